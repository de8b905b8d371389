using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class PauseTests : GameplayTest
    {
        static GameObject Panel(string field) => (GameObject)Serialized.Get(Object.FindObjectOfType<UICaller>(), field);

        [Fact]
        public void PauseAndTheEmotePanelToggleAndAnEmotePlays()
        {
            // The emotes the skins screen equipped: the panel shows their buttons only.
            AccountInfo.emotes = "Wave,Dance&Wave";
            EnterLevel();
            host.Run("key pause");
            Assert.True(Shown(Panel("pausePanel")));
            Assert.True(CommonVars.paused);
            Assert.True(Cursor.visible);
            host.Run("key pause");
            Assert.False(Shown(Panel("pausePanel")));
            Assert.False(CommonVars.paused);

            host.Run("key horn");
            Assert.True(Shown(UIStuff.emotePanel));
            Assert.True(Find("Wave").activeInHierarchy);
            Assert.Null(Find("Dance"));
            host.Run("press UICaller.DoEmote 1");
            Engine.Step();
            Assert.False(Shown(UIStuff.emotePanel));
            Assert.Equal(1, Me.myAnimator.GetInteger("Emote"));
        }

        [Fact]
        public void APrivateGameStartsAtOnceAndTheCameraGoesToTheNextAndPreviousPlayer()
        {
            CommonVars.nextLevel = "Scenes/Levels/Level 0";
            host.Run("press UICaller.PlayPublicGame");
            for (int f = 0; f < 600 && Me == null; f++) Engine.Step();
            Engine.Run(1f);
            Assert.False(Me.gameStarted);
            host.Run("press UICaller.PrivateGameStart");
            Assert.True(Me.gameStarted);

            host.Run("join Patron");
            Engine.Run(2f);
            var camera = Object.FindObjectOfType<PlayerCamera>();
            host.Run("press UICaller.CameraNextPlayer");
            Assert.Equal("Patron", camera.cameraTarget.GetComponent<Player>().username);
            host.Run("press UICaller.CameraPrevPlayer");
            Assert.Equal(Me.transform, camera.cameraTarget);
            host.Run("press UICaller.CameraPrevPlayer");
            Assert.Equal("Patron", camera.cameraTarget.GetComponent<Player>().username);
        }

        [Fact]
        public void ThePauseMenuAsksBeforeLeavingQuittingOrOpeningTheLevelsPage()
        {
            EnterLevel();
            host.Run("press UICaller.ComingSoon");
            Assert.Equal(LangStrings.comingSoonTitle, UIStuff.errorTitle.text);

            host.Run("press UICaller.AskIfOpenThisLink \"This Level's wiki page\"");
            Assert.EndsWith("backrooms-wiki.wikidot.com/level-0</color>", UIStuff.yesNoText.text);

            int quits = Application.quitCount;
            host.Run("press UICaller.AskIfQuitTheGame");
            host.Run("yes");
            Assert.Equal(quits + 1, Application.quitCount);

            host.Run("press UICaller.AskIfGoBackToMainMenu");
            host.Run("yes");
            for (int f = 0; f < 600 && SceneManager.GetActiveScene().name != "Menu"; f++) Engine.Step();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }
    }
}
