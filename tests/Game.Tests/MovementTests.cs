/*
 * Checks ControllerKCC when other players share the session. Other players animate and move from
 * their own input while we chat, are dead or sit in a car. A host's mouse turns only its own
 * player. Running out of energy drops to a walk, and walking below full energy keeps the camera
 * shake on. HostWithWardenRunning writes Warden's input straight into the runner's PeerInput, so
 * the host simulates Warden as if it were holding forward and run.
 */
using System.Linq;
using Fusion;
using Fusion.Addons.SimpleKCC;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>ControllerKCC with other players in the session, and the stamina.</summary>
    public class MovementTests : GameplayTest
    {
        static ControllerKCC Legs => Me.GetComponent<ControllerKCC>();

        /// <summary>
        /// This is the first player without input authority, which in these sessions is the one
        /// joined peer.
        /// </summary>
        static Player Other => Object.FindObjectsOfType<Player>().First(p => !p.HasInputAuthority);

        /// <summary>
        /// The animator's forward bool, held by the customization handler, serves as the sign that
        /// a player is walking.
        /// </summary>
        static bool Walks(Player player) => player.GetComponent<CharacterCustomizationHandler>().myAnimator.GetBool("forward");

        // A session this game hosts (so it simulates every player) in that scene, with Warden joined, both rested to full
        // energy, then Warden holding forward and run.
        void HostWithWardenRunning(int scene)
        {
            host.Run("press UICaller.LoadANewSession " + scene);
            // Steps at most 1500 frames until our player exists and has started, so a slow spawn
            // cannot hang the test.
            for (int f = 0; f < 1500 && !(Me != null && Me.gameStarted); f++) Engine.Step();
            host.Run("join Warden");
            var input = new NetworkInput();
            input.Set(new InputData());
            // PeerInput is keyed by the peer's input authority, so this entry is what the host
            // reads as Warden's input on each tick.
            CommonVars.netRunner.PeerInput[Other.Object.InputAuthority] = input;
            Engine.Run(6f);
            input.Set(new InputData { States = InputState.FORWARD | InputState.RUN });
        }

        [Fact]
        public void OtherPlayersAnimateByTheirOwnInputWhileWeAreDeadOrChatting()
        {
            EnterLevel();
            host.Run("join Warden");
            // MovementInput is non-public, so reflection sets Warden's controller to move along x
            // without any real input.
            typeof(ControllerKCC).GetProperty("MovementInput", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(Other.GetComponent<ControllerKCC>(), new Vector2(1, 0));
            CommonVars.chatOpen = true;
            Engine.Step();
            Assert.True(Walks(Other));
            CommonVars.chatOpen = false;
            CommonVars.died = true;
            Engine.Step();
            Assert.True(Walks(Other));
        }

        [Fact]
        public void AHostTurnsAndShowsOnlyItsOwnPlayerAndMovesTheOthersWhileItChats()
        {
            HostWithWardenRunning(2);
            var look = Other.GetComponent<SimpleKCC>().LookRotation;
            var start = Other.transform.position;
            // Thirty steps of mouse input turn only our own look rotation. Warden spends energy
            // because it is running, while ours stays full and the bar and percentage show 100%.
            host.Run("key Mouse X=1+Mouse Y=1 30");
            Assert.Equal(look, Other.GetComponent<SimpleKCC>().LookRotation);
            Assert.NotEqual(look, Me.GetComponent<SimpleKCC>().LookRotation);
            Assert.True(Other.GetComponent<ControllerKCC>().energy < 0.99f);
            Assert.Equal(1f, Legs.energy);
            Assert.Equal(1f, UIStuff.energyBar.fillAmount);
            Assert.Equal("100%", UIStuff.energyPercentage.text);

            // With chat open, the host keeps simulating Warden, which covers more than 2 units in
            // half a second.
            CommonVars.chatOpen = true;
            var before = Other.transform.position;
            Engine.Run(0.5f);
            Assert.True(Vector3.Distance(before, Other.transform.position) > 2f);
            Assert.True(Walks(Other));
            Assert.True(Vector3.Distance(start, before) > 2f);
        }

        [Fact]
        public void OthersKeepMovingWhileWeSitInACar()
        {
            // Slot 3 of the stored account gets the car skin so that UICaller.CarSpawn has a car
            // to spawn.
            GameServer.Server.Read(s => s.ByName("Wanderer")).EquippedSkins[3] = Scenes.CarName;
            HostWithWardenRunning(7);
            host.Run("press UICaller.CarSpawn");
            Engine.Run(3.5f);
            var car = CommonVars.ourCar.GetComponentInChildren<Item>();
            // Standing 3 units behind the car and facing it puts it in reach of the use key.
            Me.TeleportTo(car.transform.position - new Vector3(0f, 0f, 3f), Quaternion.identity);
            Engine.Step();
            host.Run("key use");
            Engine.Run(1.5f);
            Assert.False(string.IsNullOrEmpty(Me.inAVehicle));

            var before = Other.transform.position;
            Engine.Run(0.5f);
            Assert.True(Vector3.Distance(before, Other.transform.position) > 0.5f);
        }

        [Fact]
        public void RunningOutOfEnergyWhileTheBarFlashesSlowsToAWalk()
        {
            EnterLevel();
            // A 2-second clip keeps the energy bar's flash animation playing through the steps
            // that follow.
            UIStuff.energyBar.GetComponent<Animation>().clip = new AnimationClip { length = 2f };
            Legs.energy = 0.02f;
            // A jump with only 0.02 energy left empties the bar and starts the flash.
            host.Run("key jump 1");
            Assert.True(UIStuff.energyBar.GetComponent<Animation>().isPlaying);
            var start = Me.transform.position;
            host.Run("key forward+run 60");
            Assert.Equal(0f, Legs.energy, 2);
            // Walking covers 2 units in 60 steps, so a distance of 2 to 3 shows that the run fell
            // back to a walk.
            Assert.InRange((Me.transform.position - start).z, 2f, 3f);
        }

        [Fact]
        public void WalkingLeftBelowFullEnergyKeepsTheShakeOn()
        {
            EnterLevel();
            var shake = (Animator)Serialized.Get(Legs, "camShake");
            Legs.energy = 0.5f;
            // Shake stays at 1 after 5 steps of walking left at half energy, and again after 6
            // more.
            host.Run("key left 5");
            Assert.Equal(1f, shake.GetFloat("Shake"));
            host.Run("key left 6");
            Assert.Equal(1f, shake.GetFloat("Shake"));
        }
    }
}
