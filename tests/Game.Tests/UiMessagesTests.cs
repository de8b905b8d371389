/*
 * Checks the menu's message panels, the drop-amount field, the screen fade, startup gating and how
 * `UIStuffSetter` behaves across re-enabling, quitting and re-initialization. Each test works
 * through host commands. The returned text carries prompt, notification, error, scene and quit
 * lines, which the asserts search.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UiMessagesTests : MenuTest
    {
        static UIStuffSetter Setter => Object.FindObjectOfType<UIStuffSetter>();

        [Fact]
        public void APromptRunsItsActionOnYesWhichShowsANotificationOrAnErrorAndTheCursorReturns()
        {
            var cache = Path.Combine(Application.persistentDataPath, "Avatars");
            // The cache directory is created first so the first delete has something to remove.
            Directory.CreateDirectory(cache);
            Assert.Contains("prompt: Delete Avatar Cache", Host("press Settings.DeleteAvatarCachePrompt", "show"));
            // Answering yes runs the prompt's action, and its success shows as a notification.
            Assert.Contains("notification: Avatar cache deleted.", Host("yes", "show"));
            Assert.False(Directory.Exists(cache));

            // The directory is gone by now, so the same action fails and shows an error with title
            // and message split by " | ".
            var shown = Host("press Settings.DeleteAvatarCachePrompt", "yes", "show");
            Assert.Contains("error: Couldn't Delete Cache | The avatar cache could not be deleted: ", shown);
            // The error replaces the prompt rather than stacking on it.
            Assert.DoesNotContain("prompt:", shown);
            // The error text uses the English message font.
            Assert.Equal("messageFontENG", UIStuff.errorText.font.name);
        }

        [Fact]
        public void DropAmountStaysBetweenOneAndTheMaximum()
        {
            Setter.maximumDropAmount = 5;
            var amount = Widget<InputField>(Setter, "dropAmount");
            // 4 + 1 reaches the maximum of 5.
            Host("set UIStuffSetter.dropAmount 4", "press UIStuffSetter.AddDropAmount");
            Assert.Equal("5", amount.text);
            // Adding past the maximum leaves 5 and shows a notification instead.
            Assert.Contains("notification: You don't have this item.", Host("press UIStuffSetter.AddDropAmount", "show"));
            Assert.Equal("5", amount.text);

            // 2 − 1 = 1, and the second reduce stops at the lower bound of 1.
            Host("set UIStuffSetter.dropAmount 2", "press UIStuffSetter.ReduceDropAmount", "press UIStuffSetter.ReduceDropAmount");
            Assert.Equal("1", amount.text);
            // Typing 6, above the maximum, or 0, below one, clears the field instead of clamping.
            foreach (var text in new[] { "6", "0" })
            {
                Host("set UIStuffSetter.dropAmount " + text);
                Assert.Equal("", amount.text);
            }
            // The maximum itself is accepted as typed.
            Host("set UIStuffSetter.dropAmount 5");
            Assert.Equal("5", amount.text);
        }

        [Fact]
        public void FadeOutDarkensToMinusSevenInTwoSecondsAndFadeInReturnsToTheScenesExposure()
        {
            // The parameter is kept by reference, so later reads see the fade's current value.
            var exposure = Setter.fadeImageEffect.postExposure;
            // The exposure starts at 1, as the `FadeIn` check below shows. Halfway through a
            // 2-second fade to −7 it should be (1 + −7) / 2 = −3, hence the ±0.2 range.
            Host("wait 2", "press UIStuffSetter.FadeOut", "wait 1");
            Assert.InRange(exposure.value, -3.2f, -2.8f);
            Host("wait 1.1");
            // 2.1 seconds after the start the fade has ended exactly at −7.
            Assert.Equal(-7f, exposure.value);
            Host("press UIStuffSetter.FadeIn", "wait 1.5");
            Assert.Equal(1f, exposure.value);
        }

        [Fact]
        public void StartAndCustomizationWaitForTheStartupCustomization()
        {
            // A non-empty slot 0 holding a customization string marks the startup process as done.
            AccountInfo.equipped_skins = new[] { "M,blue,yellow,black,black,black,Rallaro", "Default Knife" };
            var customization = Object.FindObjectsOfType<Transform>(true).First(t => t.name == "Customization Panel").gameObject;
            Assert.DoesNotContain("error:", Host("press UIStuffSetter.ShowCustomizationIfUserHasDoneTheStartupProcess", "show"));
            Assert.True(customization.activeSelf);
            Host("press UIStuffSetter.ShowTheStartMenuOrLoadTheStartupCutscene");
            // When startup is done, the start menu is shown by setting "Wake Up" on the menu
            // canvas animator.
            Assert.True(Widget<Animator>(Setter, "menuCanvasAnimator").GetBool("Wake Up"));

            // An empty slot 0 means startup is not done: customization is refused, and the start
            // action loads the cutscene scene instead.
            AccountInfo.equipped_skins = new[] { "" };
            Assert.Contains("error: Customization Unavailable", Host("press UIStuffSetter.ShowCustomizationIfUserHasDoneTheStartupProcess", "show"));
            Assert.Contains("scene: Rallaro Headquarters", Host("press UIStuffSetter.ShowTheStartMenuOrLoadTheStartupCutscene", "show"));
        }

        [Fact]
        public void ASetterWithoutAPlayersListKeepsTheSharedOneAndEnablingAgainAddsNoSecondLanguageHandler()
        {
            var players = UIStuff.playersListText;
            // With its own players list removed, re-enabling must leave the shared `UIStuff`
            // reference as it was.
            Serialized.Set(Setter, "playersListText", null);
            Setter.enabled = false;
            Setter.enabled = true;
            // Unity's `==` is used because it compares object identity here.
            Assert.True(players == UIStuff.playersListText);
            var table = Serialized.Get(Setter, "langStringsTable");
            // Disabling and enabling again leaves a single handler on the strings table.
            Assert.Single((System.Collections.IList)Serialized.Get(table, "handlers"));
        }

        [Fact]
        public void RageQuitQuitsBehindTheLoadingPanelAndInitializationRepeatStartsOver()
        {
            int quits = Application.quitCount;
            // `RageQuit` asks the application to quit exactly once, and the loading panel is shown
            // over the menu.
            Assert.Contains("quit: the game asked to quit", Host("press UIStuffSetter.RageQuit", "show"));
            Assert.Equal(quits + 1, Application.quitCount);
            Assert.True(UIStuff.loadingPanel.activeSelf);

            var old = Object.FindObjectOfType<NetManager>();
            Host("press UIStuffSetter.InitializationRepeat");
            Assert.Equal("Startup", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Unity's `==` reports the old `NetManager` as destroyed, and the startup scene has
            // made a new one.
            Assert.True(old == null);
            Assert.NotNull(Object.FindObjectOfType<NetManager>());
        }
    }
}
