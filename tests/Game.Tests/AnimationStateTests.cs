/*
 * Builds small state machines on an animator and steps the engine clock to check the game's
 * `StateMachineBehaviour` classes. Each behaviour sits on a state entered from Idle through a
 * parameter and left at exit time 1, the end of its half-second clip. The last test uses the skin
 * shop's avatar animator instead, so the behaviour can act on the SkinLoader's avatar root.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AnimationStateTests : GameTest
    {
        /// <summary>
        /// Idle is added first. The behaviour's state follows when the parameter matches value, and
        /// returns to Idle once its 0.5 s clip has played.
        /// </summary>
        static Animator Machine(string state, StateMachineBehaviour behaviour, string parameter, object value)
        {
            var animator = Add<Animator>();
            animator.AddState("Idle");
            animator.AddState(state, length: 0.5f);
            animator.AddStateBehaviour(state, behaviour);
            animator.AddTransition("Idle", state, parameter, value);
            animator.AddTransition(state, "Idle", exitTime: 1f);
            Engine.Step();
            return animator;
        }

        /// <summary>
        /// Reads the current state of layer 0 by name.
        /// </summary>
        static bool In(Animator animator, string state) => animator.GetCurrentAnimatorStateInfo(0).IsName(state);

        [Fact]
        public void ResetEmotePlaysTheEmoteOnce()
        {
            // `ResetEmote` sets Emote back to 0 once Wave is entered, so the transition does not
            // fire again. Two seconds later the animator is back in Idle.
            var animator = Machine("Wave", ScriptableObject.CreateInstance<ResetEmote>(), "Emote", 3);
            animator.SetInteger("Emote", 3);
            Engine.Step();
            Assert.True(In(animator, "Wave"));
            Assert.Equal(0, animator.GetInteger("Emote"));
            Engine.Run(2f);
            Assert.True(In(animator, "Idle"));
        }

        [Fact]
        public void DisableBoolOnEndClearsItsBoolOnlyWhenTheStateEnds()
        {
            var behaviour = ScriptableObject.CreateInstance<DisableBoolOnEnd>();
            behaviour.boolName = "sitting";
            var animator = Machine("Sit", behaviour, "sitting", true);
            animator.SetBool("sitting", true);
            // At 0.25 s the 0.5 s Sit state is half played, so sitting must still be set.
            Engine.Run(0.25f);
            Assert.True(In(animator, "Sit"));
            Assert.True(animator.GetBool("sitting"));
            Engine.Run(2f);
            Assert.True(In(animator, "Idle"));
            Assert.False(animator.GetBool("sitting"));
        }

        [Fact]
        public void DeathBoolIsClearedWhenTheDeathStateIsLeft()
        {
            // dead stays set halfway through Death and is cleared once Idle is reached.
            var animator = Machine("Death", ScriptableObject.CreateInstance<DisableDeathBoolWhenEntered>(), "dead", true);
            animator.SetBool("dead", true);
            Engine.Run(0.25f);
            Assert.True(In(animator, "Death"));
            Assert.True(animator.GetBool("dead"));
            Engine.Run(2f);
            Assert.True(In(animator, "Idle"));
            Assert.False(animator.GetBool("dead"));
        }

        [Fact]
        public void RandomIdlePicksAWholeRandomnessFrom1To9AndStraightensTheAvatarAfter()
        {
            // The Menu's skins shop holds the SkinLoader and its avatar's animator.
            var skin = Object.FindObjectOfType<SkinLoader>();
            var avatar = (Transform)Serialized.Get(skin, "avatarRoot");
            // `Serialized.Set` returns the object it set, so the behaviour's two serialized
            // switches are set in a chain.
            var behaviour = Serialized.Set(ScriptableObject.CreateInstance<RandomRandomness>(), "parentIsSkinLoader", true);
            Serialized.Set(behaviour, "enableRootMotion", true);
            var animator = avatar.GetComponent<Animator>();
            animator.AddState("Idle");
            animator.AddState("Random", length: 0.5f);
            animator.AddStateBehaviour("Random", behaviour);
            animator.AddTransition("Idle", "Random", "idle", null);
            animator.AddTransition("Random", "Idle", exitTime: 1f);
            Engine.Step();

            var seen = new System.Collections.Generic.HashSet<float>();
            // Forty rounds. Each trigger enters Random and records the Randomness float; then the
            // avatar is pushed to z=3 and must be back at zero after the state ends.
            for (int i = 0; i < 40; i++)
            {
                animator.SetTrigger("idle");
                Engine.Step();
                Assert.True(In(animator, "Random"));
                seen.Add(animator.GetFloat("Randomness"));
                avatar.localPosition = new Vector3(0, 0, 3);
                Engine.Run(1f);
                Assert.Equal(Vector3.zero, avatar.localPosition);
            }
            // enableRootMotion leaves root motion switched on.
            Assert.True(animator.applyRootMotion);
            // More than three distinct values over 40 draws shows the value varies. Each value
            // must be a whole number from 1 to 9.
            Assert.True(seen.Count > 3);
            Assert.All(seen, r => Assert.True(r >= 1 && r <= 9 && r == Mathf.Round(r)));
        }
    }
}
