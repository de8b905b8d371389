/*
 * Checks navigation from UICaller: pausing, opening links, quitting, the coming-soon error, going
 * back to the login menu or the main menu, and the emote panel. Most actions go through the host's
 * press, yes and show commands. The text that show returns carries prompt, opened, loading, error
 * and scene entries, so a test can check that nothing happens before yes and that the action
 * follows after it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class NavigationTests : MenuTest
    {
        /// <summary>
        /// Uses the scene's UICaller, or adds one when the scene has none.
        /// </summary>
        static UICaller Caller => Object.FindObjectOfType<UICaller>() ?? Add<UICaller>();

        [Fact]
        public void LinksQuitComingSoonAndTheLoginMenuAskFirstThenDoIt()
        {
            Caller.PauseOrUnpause(true);
            Assert.True(CommonVars.paused);
            Assert.True(((GameObject)Serialized.Get(Caller, "pausePanel")).activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            // UNITY_PLATFORM is set for the link checks, and the finally block clears it again so
            // later tests do not inherit it.
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", "WindowsPlayer");
            try
            {
                // The first show lists the prompt but no opened link, and only the yes that
                // follows opens the page.
                var shown = Host("press UICaller.AskIfOpenThisLink This Level's wiki page", "show");
                Assert.Contains("prompt: Open Link", shown);
                Assert.DoesNotContain("opened: http://backrooms-wiki.wikidot.com", shown);
                Assert.Contains("opened: http://backrooms-wiki.wikidot.com", Host("yes", "show"));
                // The account-removal mail carries the last seven digits of the account id.
                Assert.Contains("user%20ID%20is%207341001", Host("press Settings.RequestAccountRemovalPrompt", "yes", "show"));
            }
            finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }

            // Counting quits shows that the question alone does not quit, while yes shows the
            // goodbye loading text and quits exactly once.
            int quits = Application.quitCount;
            Host("press UICaller.AskIfQuitTheGame");
            Assert.Equal(quits, Application.quitCount);
            Assert.Contains("loading: Bye! Come back soon :)", Host("yes", "show"));
            Assert.Equal(quits + 1, Application.quitCount);

            // Locking the cursor first shows that ComingSoon unlocks it for the error and that
            // LockCursorIfItWasLocked restores the lock afterwards.
            Cursor.lockState = CursorLockMode.Locked;
            Assert.Contains("error: Coming Soon", Host("press UICaller.ComingSoon", "show"));
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Host("press UIStuffSetter.LockCursorIfItWasLocked");
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            Host("press UICaller.AskIfGoBackToLoginMenu");
            Assert.Contains("scene: Startup", Host("yes", "show"));
        }

        [Fact]
        public void EachLevelOpensItsOwnWikiPageAndOtherScenesTheWikisMainPage()
        {
            // Each level scene maps to its own page path, while the Menu scene falls back to the
            // main wiki page.
            foreach (var (scene, page) in new[] { ("Level 0", "/level-0"), ("The Manila Room", "/manila-room"), ("Level Fun =)", "/level-fun"), ("Menu", "wikidot.com") })
            {
                Host("scene " + scene);
                Caller.AskIfOpenThisLink("This Level's wiki page");
                Assert.EndsWith(page, (string)Serialized.Get(Caller, "linkToOpen"));
            }
            // Any other text is stored as the link unchanged.
            Caller.AskIfOpenThisLink("https://example.org/");
            Assert.Equal("https://example.org/", Serialized.Get(Caller, "linkToOpen"));
        }

        [Fact]
        public void InALevelPauseAndEmotesOpenTheirPanelsTheWikiIsTheLevelsAndTheMenuIsAQuestionAway()
        {
            Host("press UICaller.PlayPublicGame");
            // Steps at most 1500 frames until our player has started, so the pause key acts in a
            // running game.
            for (int f = 0; f < 1500 && !(CommonVars.ourPlayer != null && CommonVars.ourPlayer.gameStarted); f++) Engine.Step();
            // The pause key toggles: the first press pauses, shows the panel and frees the cursor,
            // and the second press undoes all three and locks the cursor again.
            Host("key pause");
            Assert.True(CommonVars.paused && Widget<GameObject>(Caller, "pausePanel").activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Host("key pause");
            Assert.False(CommonVars.paused || Widget<GameObject>(Caller, "pausePanel").activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // The horn key opens the emote panel, and choosing emote 3 closes it again.
            Host("key horn");
            Assert.True(Widget<GameObject>(Caller, "emotePanel").activeSelf);
            Host("press UICaller.DoEmote 3", "wait 0.1");
            Assert.False(Widget<GameObject>(Caller, "emotePanel").activeSelf);
            // The emote state plays it once: entering it puts "Emote" back to 0.
            Assert.True(CommonVars.ourPlayer.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Emote"));
            Assert.Equal(0, CommonVars.ourPlayer.myAnimator.GetInteger("Emote"));

            Environment.SetEnvironmentVariable("UNITY_PLATFORM", "WindowsPlayer");
            // In Level 0 the wiki link opens that level's page through a web archive address.
            try { Assert.Contains("opened: https://web.archive.org/web/20221022031007/https://backrooms-wiki.wikidot.com/level-0", Host("press UICaller.AskIfOpenThisLink This Level's wiki page", "yes", "show")); }
            finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }

            // Going back to the menu asks first, and yes loads the Menu scene within three
            // seconds.
            Assert.Contains("prompt: Back to Menu", Host("press UICaller.AskIfGoBackToMainMenu", "show"));
            Assert.Contains("scene: Menu", Host("yes", "wait 3", "show"));
        }
    }
}
