// Stand-in for UnityEngine.Localization.Settings (LocalizationSettings, LocalizedStringDatabase): the locales of
// Localization/Locales.txt and the string tables Localization/<table>.<code>.tsv (key<TAB>text, "\n" = newline)
// next to the assemblies; a locale without its own table, or an entry missing from it, falls back to English.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        static Locale selected;
        static LocalesProvider locales;
        static readonly LocalizationSettings instance = new LocalizationSettings();

        internal static string DataFolder => Path.Combine(AppContext.BaseDirectory, "Localization");

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalesProvider AvailableLocales => locales ??= new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => AsyncOperationHandle<LocalizationSettings>.Done(instance);

        public static Locale SelectedLocale
        {
            get
            {
                if (selected == null)
                {
                    List<Locale> all = AvailableLocales.Locales;
                    // With no locale chosen, English is taken, else the third listed locale, else
                    // the first, or null if none. Unity instead asks its startup locale selectors,
                    // such as the system language.
                    selected = all.FirstOrDefault(l => l.Identifier.Code == "en") ?? (all.Count > 2 ? all[2] : all.FirstOrDefault());
                }
                return selected;
            }
            set
            {
                if (value == selected) return;
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        internal LocalesProvider()
        {
            string file = Path.Combine(LocalizationSettings.DataFolder, "Locales.txt");
            if (!File.Exists(file)) { Debug.LogError("Localization stand-in: no " + file); return; }
            foreach (string line in File.ReadAllLines(file))
                if (line.Trim().Length > 0) Locales.Add(new Locale(line.Trim()));
        }
    }

    public class LocalizedStringDatabase
    {
        readonly Dictionary<string, StringTable> loaded = new Dictionary<string, StringTable>();
        string defaultTable;

        public TableReference DefaultTable
        {
            get
            {
                if (defaultTable == null)
                {
                    // The default table is the first *.en.tsv file in ordinal order, not one set
                    // in the project's localization settings; with no such file its name is empty.
                    string[] english = Directory.Exists(LocalizationSettings.DataFolder) ? Directory.GetFiles(LocalizationSettings.DataFolder, "*.en.tsv") : new string[0];
                    Array.Sort(english, StringComparer.Ordinal);
                    defaultTable = english.Length > 0 ? Path.GetFileName(english[0]).Replace(".en.tsv", "") : "";
                }
                return defaultTable;
            }
        }

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            string name = string.IsNullOrEmpty(tableReference.TableCollectionName) ? DefaultTable.TableCollectionName : tableReference.TableCollectionName;
            string code = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier.Code ?? "en";
            string key = name + "." + code;
            if (loaded.TryGetValue(key, out StringTable table)) return table;
            table = new StringTable(name, new LocaleIdentifier(code));
            if (code != "en") Fill(table, name + ".en.tsv");
            Fill(table, key + ".tsv");
            return loaded[key] = table;
        }

        static void Fill(StringTable table, string fileName)
        {
            string file = Path.Combine(LocalizationSettings.DataFolder, fileName);
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) table.AddEntry(line.Substring(0, tab), line.Substring(tab + 1).Replace("\\n", "\n"));
            }
        }
    }
}
