/*
 * Checks the Menu's Settings controls. Each saves its PlayerPrefs key and applies its effect on
 * audio, input, screen, quality, reflections, screensaver or language, and reset all restores
 * them. MenuTest readies a fresh run in the Menu and provides Widget for reading serialized
 * fields. Controls are driven with host set and press commands; a few tests touch widgets directly
 * to check when during startup changes begin to save. Tests that change the quality level or
 * fullscreen set them back at the end because both are engine-wide state.
 */
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tests played through the host's commands from the Menu scene, where GameTest starts them.</summary>
    public abstract class MenuTest : GameTest
    {
        // The Menu's scripts start and the start's last steps (the menu session) end; the next level and pause are a fresh run's.
        protected MenuTest()
        {
            CommonVars.nextLevel = "Scenes/Levels/Level 0";
            CommonVars.paused = false;
            Host("wait 1");
        }

        /// <summary>
        /// Reads a serialized field by name and casts it, so a wrong type argument throws
        /// InvalidCastException.
        /// </summary>
        protected static T Widget<T>(Component owner, string field) => (T)Serialized.Get(owner, field);
    }

    public class SettingsTests : MenuTest
    {
        static Settings Settings => Object.FindObjectOfType<Settings>();

        [Fact]
        public void EachControlSavesItsKeyAndDrivesItsSettingAndResetAllRestoresThem()
        {
            // A fresh MouseLook receives the sensitivity setting, and a setting of 2 makes its x
            // sensitivity 4.
            var look = Add<MouseLook>();
            Host("set Settings.masterVolume 0.3", "set Settings.musicVolume 0.4", "set Settings.viewSensitivity 2", "set Settings.UIScale 1200",
                "set Settings.imageEffectToggle false", "set Settings.realtimeReflectionsToggle false", "set Settings.fullscreenToggle false", "set Settings.customFPS 45",
                "set Settings.customScreensaver 2", "set Settings.defaultInputToggle false", "press Settings.SetQualityLevel 1", "press Settings.SetLanguage 1", "wait 0.5");

            Assert.Equal(0.3f, AudioListener.volume);
            Assert.Equal(0.4f, GameObject.FindWithTag("Music").GetComponent<AudioSource>().volume);
            Assert.Equal(4f, Widget<float>(look, "xSensitivity"));
            Assert.Equal(new Vector2(1200, 1200), Object.FindObjectOfType<CanvasScaler>().referenceResolution);
            Assert.False(GameObject.FindWithTag("HeavyImageFX").GetComponent<Volume>().enabled);
            Assert.False(Screen.fullScreen);
            // Turned off, reflections leave the Menu's probes as they are.
            Assert.True(Object.FindObjectOfType<ReflectionProbe>().enabled);
            Assert.Equal(45, Application.targetFrameRate);
            // By now the stored screensaver time of 2 has run out, so the screensaver is up.
            Host("wait 2.5");
            Assert.True(Widget<GameObject>(Object.FindObjectOfType<Screensaver>(), "screensaver").activeSelf);
            // Turning the default input toggle off turns the override on, and CustomInput is saved
            // as 1.
            Assert.True(CommonVars.inputManager.overrideDefaultInput);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal("Russian (ru)", LocalizationSettings.SelectedLocale.LocaleName);
            Assert.Equal(new[] { 0.3f, 0.4f, 2f, 1200f }, new[] { "MasterVolume", "MusicVolume", "ViewSensitivity", "UIScale" }.Select(k => PlayerPrefs.GetFloat(k)));
            // Toggles turned off save 0, while the FPS, screensaver time, custom input and
            // language save their chosen values.
            Assert.Equal(new[] { 0, 0, 0, 45, 2, 1, 1 }, new[] { "ImageEffects", "RealtimeReflections", "Fullscreen", "FPS", "ScreensaverTime", "CustomInput", "Language" }.Select(k => PlayerPrefs.GetInt(k)));

            // Reset asks first: Host returns the shown prompt text, and confirming with yes
            // carries out the reset.
            Assert.Contains("prompt: Reset All Settings", Host("press Settings.ResetDataPrompt", "show"));
            Host("yes", "wait 0.5");
            Assert.Equal(1f, AudioListener.volume);
            Assert.Equal(new Vector2(800, 600), Object.FindObjectOfType<CanvasScaler>().referenceResolution);
            Assert.Equal("English (en)", LocalizationSettings.SelectedLocale.LocaleName);
            // Reset deletes the keys rather than writing defaults.
            Assert.False(PlayerPrefs.HasKey("MasterVolume") || PlayerPrefs.HasKey("FPS") || PlayerPrefs.HasKey("CustomInput"));
            // Quality and fullscreen are engine-wide, so they are set back for the tests that
            // follow.
            QualitySettings.SetQualityLevel(5);
            Screen.fullScreen = true;
        }

        [Fact]
        public void InALevelTheSensitivityReachesThePlayersControllerAndLook()
        {
            Host("press UICaller.PlayPublicGame");
            // Waits up to 1500 frames for the local player.
            for (int f = 0; f < 1500 && CommonVars.ourPlayer == null; f++) Engine.Step();
            var player = CommonVars.ourPlayer;
            // The controller starts at 6, and sensitivity 2 doubles it to 12; the look's x
            // sensitivity likewise becomes twice its original.
            Assert.Equal(6f, Widget<float>(player.GetComponent<ControllerKCC>(), "xSensitivity"));
            Host("set Settings.viewSensitivity 2");
            Assert.Equal(12f, Widget<float>(player.GetComponent<ControllerKCC>(), "xSensitivity"));
            var look = player.GetComponentInChildren<MouseLook>(true);
            Assert.True(Widget<float>(look, "originalXSensitivity") > 0);
            Assert.Equal(2f * Widget<float>(look, "originalXSensitivity"), Widget<float>(look, "xSensitivity"));
        }

        [Fact]
        public void RegionEntriesMapToCodesBothWaysAndUnknownCodesShowEurope()
        {
            string[] codes = { "eu", "us", "usw", "asia", "jp", "kr", "sa" };
            // Runs from the last entry down so the loop ends on entry 0, eu, answering each
            // confirmation with yes.
            for (int i = codes.Length - 1; i >= 0; i--)
            {
                Host("set Settings.region " + i, "yes");
                Assert.Equal(codes[i], PlayerPrefs.GetString("PreferedRegion"));
                Assert.Equal(codes[i], CommonVars.preferedRegion);
            }
            PlayerPrefs.SetString("PreferedRegion", "kr");
            // Reloading the Menu selects the dropdown entry for the saved code: kr is entry 5, and
            // an unknown code falls back to 0.
            Host("scene Menu");
            Assert.Equal(5, Widget<TMP_Dropdown>(Settings, "region").value);
            PlayerPrefs.SetString("PreferedRegion", "mars");
            Host("scene Menu");
            Assert.Equal(0, Widget<TMP_Dropdown>(Settings, "region").value);
        }

        [Fact]
        public void ResolutionEntriesSetTheirSizeInTheFullscreenModeOfTheToggle()
        {
            // Entry 13 is 1920 × 1080 and follows the fullscreen toggle, which is on here.
            Host("set Settings.resolution 13");
            Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
            Host("set Settings.fullscreenToggle false", "set Settings.resolution 1");
            Assert.Equal((640, 360, false), (Screen.width, Screen.height, Screen.fullScreen));
            // Entry 0 leaves the size set by entry 19, 3840 × 2160.
            Host("set Settings.resolution 19", "set Settings.resolution 0");
            Assert.Equal((3840, 2160), (Screen.width, Screen.height));
            // Reset gives 1920 × 1080 and keeps the toggle's windowed mode.
            Host("press Settings.ResetResolution");
            Assert.Equal((1920, 1080, false), (Screen.width, Screen.height, Screen.fullScreen));
            Screen.fullScreen = true;
        }

        [Fact]
        public void ControlsChangedBeforeStartEndsAreNotSavedButTheCustomInputToggleIs()
        {
            // Right after loading, before any frame runs, changes reach neither PlayerPrefs nor
            // the engine, except the custom input toggle, which is saved as 1.
            SceneManager.LoadScene("Menu");
            Widget<Slider>(Settings, "masterVolume").value = 0.2f;
            Widget<Toggle>(Settings, "imageEffectToggle").isOn = false;
            Widget<Toggle>(Settings, "defaultInputToggle").isOn = false;
            Assert.False(PlayerPrefs.HasKey("MasterVolume") || PlayerPrefs.HasKey("ImageEffects"));
            Assert.Equal(1f, AudioListener.volume);
            Assert.True(GameObject.FindWithTag("HeavyImageFX").GetComponent<Volume>().enabled);
            Assert.Equal(1, PlayerPrefs.GetInt("CustomInput"));

            // After one frame the startup has ended, and a slider change saves.
            Engine.Step();
            Widget<Slider>(Settings, "masterVolume").value = 0.6f;
            Assert.Equal(0.6f, PlayerPrefs.GetFloat("MasterVolume"));
        }

        [Fact]
        public void WithoutTheOnScreenToggleTheVolumeOrTheSensitivitySliderStartEndsAndKeepsTheSavedSensitivity()
        {
            PlayerPrefs.SetFloat("ViewSensitivity", 2f);
            string thrown = null;
            // Keeps the first exception message; other log types leave it null.
            Application.LogCallback log = (message, stack, type) => thrown ??= type == LogType.Exception ? message : null;
            Application.logMessageReceived += log;
            var missing = new[] { "onScreenInput", "masterVolume", "viewSensitivity" };
            for (int i = 0; i < missing.Length; i++)
            {
                SceneManager.LoadScene("Menu");
                // Each pass removes one widget before the Menu's scripts start, then checks that
                // another control still saves and that the saved sensitivity of 2 is untouched.
                Serialized.Set(Settings, missing[i], null);
                // Music volume is set to 0.2, 0.3 and 0.4 across the passes, so each check sees a
                // new value.
                Host("wait 0.5", "set Settings.musicVolume 0." + (i + 2));
                Assert.Equal((i + 2) / 10f, PlayerPrefs.GetFloat("MusicVolume"));
                Assert.Equal(2f, PlayerPrefs.GetFloat("ViewSensitivity"));
            }
            Application.logMessageReceived -= log;
            Assert.Null(thrown);
        }

        [Fact]
        public void WithoutAReflectionsChoiceTheRealtimeProbesFollowTheNewQualityLevel()
        {
            // With no reflections choice saved, quality 1 turns the probe off and quality 3 turns
            // it on.
            var probe = Object.FindObjectOfType<ReflectionProbe>();
            Host("press Settings.SetQualityLevel 1");
            Assert.False(probe.enabled);
            Host("press Settings.SetQualityLevel 3");
            Assert.True(probe.enabled);
            QualitySettings.SetQualityLevel(5);
        }

        [Fact]
        public void AnEmptyOrWordScreensaverTimeIsIgnored()
        {
            // Host returns no output for all three commands, and the empty and word values leave
            // the saved 30 in place.
            Assert.Equal("", Host("set Settings.customScreensaver 30", "set Settings.customScreensaver", "set Settings.customScreensaver soon"));
            Assert.Equal(30, PlayerPrefs.GetInt("ScreensaverTime"));
        }
    }
}
