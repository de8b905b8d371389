/*
 * Checks the player's rig in a level: camera shake versus handheld sway while walking, the
 * first-person knife and the audio listener, another player's knife and flashlight objects, and a
 * networked rotator. Each test enters a level, drives keys or item presses through the host, and
 * steps the engine before reading the components.
 */
using System.Linq;
using Fusion;
using SteamAudio;
using UnityEngine;
using UnityStandardAssets.Cameras;
using Xunit;

namespace Game.Tests
{
    /// <summary>The player's animation-state scripts and movers in a level.</summary>
    public class PlayerRigTests : GameplayTest
    {
        [Fact]
        public void StandingStillHandsTheCameraShakeToTheSwayAndWalkingTakesItBack()
        {
            EnterLevel();
            var shake = (Animator)Serialized.Get(Me.GetComponent<ControllerKCC>(), "camShake");
            var sway = Me.GetComponentInChildren<HandHeldCam>();
            // Standing still, the shake animator is off and the sway holds its base amount of 5.
            Assert.False(shake.enabled);
            Assert.Equal(5f, sway.m_BaseSwayAmount);

            host.Run("key forward 20");
            // The sway falls gradually: it is partway down after the first forward input and
            // reaches zero after the second, when the shake animator takes over.
            Assert.True(sway.m_BaseSwayAmount < 5f);
            host.Run("key forward 20");
            Assert.Equal(0f, sway.m_BaseSwayAmount);
            Assert.True(shake.enabled);
        }

        [Fact]
        public void TheKnifeShowsInHandWhileHeldEvenIfHiddenAndTheCameraIsTheListener()
        {
            EnterLevel();
            Assert.Equal(Me.myCamera, SteamAudioManager.listener);
            var rig = Me.GetComponent<CharacterCustomizationHandler>();
            host.Run("press UIStuffSetter.ShowItemInfo Knife");
            host.Run("press UIStuffSetter.UseItem");
            Engine.Step();
            Assert.True(rig.knifeVisualFirstPerson.activeSelf);

            // Hiding the held knife by hand is undone on the next frame.
            rig.knifeVisualFirstPerson.SetActive(false);
            Engine.Step();
            Assert.True(rig.knifeVisualFirstPerson.activeSelf);

            // Switching weapons puts the knife away, so it then stays hidden.
            host.Run("key switchWeapons");
            Engine.Step();
            Assert.False(rig.knifeVisualFirstPerson.activeSelf);
        }

        [Fact]
        public void AnotherPlayersKnifeAndFlashlightSwapOnItsOwnRig()
        {
            // Overseer's first equipped skin is written on the test server before entering, so the
            // joined player's rig is built from it.
            GameServer.Server.Read(s => s.ByName("Overseer")).EquippedSkins[0] = "F,red,yellow,black,black,black,livethink";
            EnterLevel();
            host.Run("join Overseer");
            Engine.Run(0.5f);
            var rig = Object.FindObjectsOfType<Player>().Single(p => p.username == "Overseer").GetComponent<CharacterCustomizationHandler>();
            rig.ShowItem("Knife");
            rig.ShowItemTypeShit(Items.Flashlight);
            // Showing an item moves it from its pocket object to its visual one, and hiding it
            // moves it back.
            Assert.False(rig.knifePocketF.activeSelf);
            Assert.True(rig.knifeVisualF.activeInHierarchy);
            Assert.False(rig.flashlightPocketF.activeSelf);

            rig.HideItem("Knife");
            Assert.True(rig.knifePocketF.activeSelf);
            Assert.False(rig.knifeVisualF.activeSelf);
        }

        [Fact]
        public void ANetworkedRotatorTurnsAtItsSpeedEachTick()
        {
            EnterLevel();
            var rotator = Add<NetworkedRotate>("speed=90");
            float before = rotator.transform.eulerAngles.y;
            Engine.Run(1f);
            // Precision 0 compares the turn rounded to whole degrees: 90 per second over one
            // second gives 90.
            Assert.Equal(90f, rotator.transform.eulerAngles.y - before, 0);
        }
    }
}
