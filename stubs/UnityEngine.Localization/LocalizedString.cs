// Stand-in for UnityEngine.Localization's table references, LocalizedString and LocalizedStringTable: look their
// entry up in the selected locale's table; a table's TableChanged handlers get the table when added and on every
// locale change.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; set; }
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
        public override string ToString() => TableCollectionName;
    }

    public struct TableEntryReference
    {
        public string Key { get; set; }
        public override string ToString() => Key;
    }
}

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
        /// <summary>
        /// Only the key counts here, so a string with no table name is not empty and reads from the
        /// default table. Unity also counts an empty table reference as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(TableEntryReference.Key);

        public LocalizedString() { }

        public string GetLocalizedString()
        {
            if (IsEmpty) return string.Empty;
            StringTable table = LocalizationSettings.StringDatabase.GetTable(TableReference);
            StringTableEntry entry = table.GetEntry(TableEntryReference.Key);
            return entry != null ? entry.GetLocalizedString() : $"No translation found for '{TableEntryReference.Key}' in {table.TableCollectionName}";
        }

        public override string ToString() => TableReference + "/" + TableEntryReference;
    }

    [Serializable]
    public class LocalizedStringTable
    {
        public delegate void ChangeHandler(StringTable value);

        readonly List<ChangeHandler> handlers = new List<ChangeHandler>();

        public TableReference TableReference { get; set; }

        public LocalizedStringTable() { }
        public LocalizedStringTable(TableReference tableReference) { TableReference = tableReference; }

        public StringTable GetTable() => LocalizationSettings.StringDatabase.GetTable(TableReference);

        public event ChangeHandler TableChanged
        {
            add
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                handlers.Add(value);
                if (handlers.Count == 1) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                value(GetTable());
            }
            remove
            {
                handlers.Remove(value);
                if (handlers.Count == 0) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        void OnLocaleChanged(Locale locale)
        {
            StringTable table = GetTable();
            foreach (ChangeHandler handler in handlers.ToArray()) handler(table);
        }
    }
}
