/*
 * Checks the emote panel, the horn key pressed before any local player exists, and a private start
 * followed by camera cycling. Each test enters a level or loads one through host commands, steps
 * the engine, then reads player fields and UI singletons.
 */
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
        public void TheEmotePanelShowsOnlyTheEquippedEmotes()
        {
            // The emotes the skins screen equipped: the panel shows their buttons only.
            AccountInfo.emotes = "Wave,Dance&Wave";
            EnterLevel();
            host.Run("key horn");
            Assert.True(Shown(UIStuff.emotePanel));
            Assert.True(Find("Wave").activeInHierarchy);
            Assert.Null(Find("Dance"));
        }

        [Fact]
        public void TheHornBeforeOurPlayerIsThereThrowsNothing()
        {
            // With no local player assigned and the level loaded straight by scene command, the
            // horn has no player to act on.
            CommonVars.ourPlayer = null;
            host.Run("scene Level 0");
            int exceptions = 0;
            // Only exception logs are counted, and the handler is removed before asserting so it
            // does not outlive the test.
            Application.LogCallback count = (message, stack, type) => { if (type == LogType.Exception) exceptions++; };
            Application.logMessageReceived += count;
            host.Run("key horn");
            Application.logMessageReceived -= count;
            Assert.Equal(0, exceptions);
            Assert.False(Shown(UIStuff.emotePanel));
        }

        [Fact]
        public void APrivateGameStartsAtOnceAndTheCameraGoesToTheNextAndPreviousPlayer()
        {
            CommonVars.nextLevel = "Scenes/Levels/Level 0";
            host.Run("press UICaller.PlayPublicGame");
            // Steps at most 600 frames waiting for the local player to spawn; if it never does, Me
            // stays null and the next assert throws.
            for (int f = 0; f < 600 && Me == null; f++) Engine.Step();
            Engine.Run(1f);
            // A second after joining, the public session still has not started, so the press that
            // follows is what starts it.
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
            // With two players, previous from Patron returns to our player and a second previous
            // wraps round to Patron again.
            host.Run("press UICaller.CameraPrevPlayer");
            Assert.Equal("Patron", camera.cameraTarget.GetComponent<Player>().username);
        }
    }
}
