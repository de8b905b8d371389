// Stand-in for UnityEngine.Localization.Locale: one entry of Localization/Locales.txt, e.g. "English (en)".
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
        public override string ToString() => Code;
    }

    public class Locale
    {
        public string LocaleName { get; set; }
        public LocaleIdentifier Identifier { get; set; }

        /// <summary>
        /// The code comes from the last parentheses, so "English (en)" gives "en"; without them it
        /// is the whole trimmed name.
        /// </summary>
        public Locale(string localeName)
        {
            LocaleName = localeName;
            int open = localeName.LastIndexOf('('), close = localeName.LastIndexOf(')');
            Identifier = new LocaleIdentifier(open >= 0 && close > open ? localeName.Substring(open + 1, close - open - 1).Trim() : localeName.Trim());
        }

        public override string ToString() => LocaleName;
    }
}
