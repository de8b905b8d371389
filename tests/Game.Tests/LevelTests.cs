/*
 * Drives a hosted public game through the host command script and checks a level from the inside:
 * our player's spawn and countdown, leaderboard rows when a peer joins and leaves, keyboard
 * movement with its energy cost, and the fallback camera. Each test starts with
 * UICaller.PlayPublicGame and then waits in engine seconds. The assertions read the shared
 * CommonVars and UIStuff state that the running game fills.
 */
using System.Linq;
using Fusion;
using Fusion.Addons.SimpleKCC;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>In a level: the player's spawn and start, other players, and movement.</summary>
    public class LevelTests : SessionTest
    {
        /// <summary>
        /// Looked up on every access, so it follows whatever CommonVars.ourPlayer holds at that
        /// moment.
        /// </summary>
        static ControllerKCC Controller => CommonVars.ourPlayer.GetComponent<ControllerKCC>();

        [Fact]
        public void OurPlayerSpawnsFrozenOnASpawnPointAndStartsAfterTheCountdown()
        {
            // Three seconds in, the player has spawned but the countdown is still running, so the
            // controller is off and the ready text shows.
            Host("press UICaller.PlayPublicGame", "wait 3");

            var player = CommonVars.ourPlayer;
            Assert.True(player.Object.HasInputAuthority);
            Assert.Equal(CommonVars.playersParent, player.transform.parent);
            Assert.Equal(player.posToSpawnTo.position, player.transform.position);
            Assert.Equal("Respawn", player.posToSpawnTo.parent.tag);
            Assert.False(Controller.enabled);
            Assert.True(UIStuff.gameReadyText.activeInHierarchy);
            Assert.Equal(new[] { "Wanderer" }, Rows);
            Assert.Equal("4", UIStuff.leaderboard.GetChild(0).Find("Rank").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(1f, UIStuff.healthBar.fillAmount);

            // Six more seconds, nine in all, take the game past the countdown: gameStarted is set,
            // the controller is enabled and the ready text is hidden.
            Host("wait 6");
            Assert.True(player.gameStarted);
            Assert.True(Controller.enabled);
            Assert.False(UIStuff.gameReadyText.activeInHierarchy);
        }

        [Fact]
        public void AnotherPlayerGetsARowWithItsRankColourAndLosesItWhenItLeaves()
        {
            Host("press UICaller.PlayPublicGame", "wait 10", "join Overseer");

            Assert.Equal(new[] { "Wanderer", "Overseer" }, Rows);
            var row = UIStuff.leaderboard.GetChild(1);
            // The second row belongs to the joined peer and shows its rank colour and special rank
            // text.
            Assert.Equal(Color.red, row.Find("Rank BG").GetComponent<UnityEngine.UI.Image>().color);
            Assert.Equal("Administrator", row.Find("Special Rank").GetComponent<UnityEngine.UI.Text>().text);
            Assert.EndsWith("2", UIStuff.playersListText.text);
            Assert.Equal(2, CommonVars.netRunner.SessionInfo.PlayerCount);
            // Something else that peer spawned goes with it only where a DummyNetBehaviour removes it.
            var peer = Object.FindObjectsOfType<Player>().Single(p => p.username == "Overseer").Object.InputAuthority;
            var prefab = new GameObject("Dropped").AddComponent<NetworkObject>();
            // This spawn happens before the prefab gets a DummyNetBehaviour, so only the second
            // spawned copy carries one.
            var kept = CommonVars.netRunner.SpawnRemote(prefab, Vector3.zero, Quaternion.identity, peer);
            prefab.gameObject.AddComponent<DummyNetBehaviour>();
            var removed = CommonVars.netRunner.SpawnRemote(prefab, Vector3.zero, Quaternion.identity, peer);

            Host("leave Overseer", "wait 0.1");
            // The != and == operators let Unity's overloaded null check treat destroyed objects as
            // null. Only the copy with a DummyNetBehaviour is gone after the leave.
            Assert.True(kept != null && removed == null);
            Assert.Equal(new[] { "Wanderer" }, Rows);
            Assert.Single(Object.FindObjectsOfType<Player>());
            // The leave posts a notification that names the departed player.
            Assert.Contains("Overseer", Notification);
            Assert.Equal(1, CommonVars.netRunner.SessionInfo.PlayerCount);
        }

        [Fact]
        public void KeysMoveThePlayerAndRunningAndJumpingSpendEnergy()
        {
            // Fifteen seconds take the game well past the countdown, so the controller is enabled
            // before any keys are sent.
            Host("press UICaller.PlayPublicGame", "wait 15");
            var start = CommonVars.ourPlayer.transform.position;
            Assert.Equal(1f, Controller.energy);

            // Walking forward for 60 steps covers 2 units along z and costs no energy.
            Host("key forward 60");
            Assert.Equal(2f, (CommonVars.ourPlayer.transform.position - start).z, 2);
            Assert.Equal(1f, Controller.energy);

            // Another 300 steps with run held bring the total to 27 units, so running covers about
            // 25 in those 300 steps and drains roughly half the energy.
            Host("key forward+run 300");
            Assert.Equal(27f, (CommonVars.ourPlayer.transform.position - start).z, 1);
            Assert.InRange(Controller.energy, 0.45f, 0.55f);
            Assert.Equal(Controller.energy, UIStuff.energyBar.fillAmount);
            // The energy percentage is a whole number, so energy 0.5 is shown as "50%".
            Assert.Equal((Controller.energy * 100).ToString("N0") + "%", UIStuff.energyPercentage.text);

            float before = Controller.energy;
            Host("key jump 1", "wait 0.05");
            // A single step of jump input costs a quarter of the energy and lifts the player off
            // the ground within 0.05 s.
            Assert.Equal(before - 0.25f, Controller.energy, 1);
            Assert.True(CommonVars.ourPlayer.transform.position.y > 0f);
            Assert.False(CommonVars.ourPlayer.GetComponent<SimpleKCC>().IsGrounded);

            // The mouse turns the body (6 degrees a tick at the default sensitivity), and forward follows it.
            Host("wait 2", "key Mouse X=1 15");
            var turned = CommonVars.ourPlayer.transform.position;
            // Fifteen steps of 6 degrees make a 90 degree turn, so the 2 units that went along z
            // before now go along x.
            Host("key forward 60");
            Assert.Equal(2f, (CommonVars.ourPlayer.transform.position - turned).x, 1);
        }

        [Fact]
        public void TheFallbackCameraFollowsOurPlayerAndCanSwitchToTheNext()
        {
            // Patron joins after the countdown, and three more seconds let the camera settle on
            // our own player.
            Host("press UICaller.PlayPublicGame", "wait 10", "join Patron", "wait 3");
            var camera = Object.FindObjectOfType<PlayerCamera>();
            Assert.Equal(CommonVars.ourPlayer.transform, camera.cameraTarget);
            Assert.True(Vector3.Distance(camera.transform.position, CommonVars.ourPlayer.transform.position) < 0.01f);

            // NextPlayer moves the camera target to Patron, the only other player, and the camera
            // reaches it within three seconds.
            Host("press PlayerCamera.NextPlayer", "wait 3");
            Assert.Equal("Patron", camera.cameraTarget.GetComponent<Player>().username);
            Assert.True(Vector3.Distance(camera.transform.position, camera.cameraTarget.position) < 0.01f);
        }
    }
}
