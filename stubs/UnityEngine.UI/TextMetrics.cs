// Stand-in helper for UnityEngine.UI.Text / TMPro.TMP_Text layout: estimates preferred sizes from text length and font size.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    internal static class TextMetrics
    {
        static readonly Regex Tags = new Regex("<[^<>]*>");
        const float CharWidth = 0.5f, LineHeight = 1.2f;

        static string[] Lines(string text)
        {
            return Tags.Replace(text ?? "", "").Split('\n');
        }

        // Widest unwrapped line: half the font size per visible character.
        public static float PreferredWidth(string text, float fontSize)
        {
            float widest = 0f;
            foreach (var line in Lines(text)) widest = Mathf.Max(widest, line.Length * CharWidth * fontSize);
            return widest;
        }

        // Lines after wrapping at wrapWidth (no wrapping when it is 0 or less), times the line height.
        public static float PreferredHeight(string text, float fontSize, float wrapWidth)
        {
            int count = 0;
            foreach (var line in Lines(text))
            {
                float w = line.Length * CharWidth * fontSize;
                count += wrapWidth > 0f && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
            }
            return count * LineHeight * fontSize;
        }

        public static float WrapWidth(RectTransform rt)
        {
            return rt == null ? 0f : rt.rect.width;
        }
    }
}
