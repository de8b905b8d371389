/*
 * Checks localization at startup and on a language switch. After half a second of engine time the
 * English locale is selected and its table fills LangStrings. Settings.SetLanguage selects another
 * locale, saves its index under the Language pref, and makes the error panel use that locale's
 * fonts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;

namespace Game.Tests
{
    public class LanguageTests : GameTest
    {
        public LanguageTests() : base(server: false) { }

        [Fact]
        public void StartupFillsLangStringsFromTheEnglishTable()
        {
            Engine.Run(0.5f);
            Assert.Equal("English (en)", LocalizationSettings.SelectedLocale.LocaleName);
            Assert.Equal("Server Not Found", LangStrings.error404Title);
        }

        [Fact]
        public void SwitchingLanguageRefillsLangStringsAndPicksThatLocalesFonts()
        {
            Engine.Run(0.5f);
            // Clearing the field first proves that the switch refills it, rather than the startup
            // value being left in place.
            LangStrings.error404Title = null;
            Object.FindObjectOfType<Settings>().SetLanguage(1);
            Engine.Run(0.5f);

            Assert.Equal("Russian (ru)", LocalizationSettings.SelectedLocale.LocaleName);
            Assert.Equal(1, PlayerPrefs.GetInt("Language"));
            Assert.Equal("Server Not Found", LangStrings.error404Title);
            UIStuff.ShowError("title", "message");
            Assert.Equal("titleFontRU", UIStuff.errorTitle.font.name);
            Assert.Equal("messageFontRU", UIStuff.errorText.font.name);
        }
    }
}
