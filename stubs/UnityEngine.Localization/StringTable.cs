// Stand-in for UnityEngine.Localization.Tables.StringTable/StringTableEntry: a key -> text table for one locale.
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        public string Key { get; }
        public string Value { get; set; }
        public StringTableEntry(string key, string value) { Key = key; Value = value; }
        /// <summary>
        /// The stored text is returned as it is; Unity runs Smart Strings formatting on entries
        /// marked smart.
        /// </summary>
        public string GetLocalizedString() => Value;
    }

    public class StringTable
    {
        readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();
        public string TableCollectionName { get; }
        public LocaleIdentifier LocaleIdentifier { get; }

        public StringTable(string tableCollectionName, LocaleIdentifier locale) { TableCollectionName = tableCollectionName; LocaleIdentifier = locale; }

        public StringTableEntry AddEntry(string key, string value) => entries[key] = new StringTableEntry(key, value);
        public StringTableEntry GetEntry(string key) => key != null && entries.TryGetValue(key, out var entry) ? entry : null;
    }
}
