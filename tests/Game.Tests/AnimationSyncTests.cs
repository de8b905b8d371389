/*
 * Checks two animator helpers outside a level: the mouse-wheel debug stepping, through key
 * commands fed to a Commands host, and the `AnimationSyncer` RPC handlers, pressed directly.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The animator helpers outside a level: the debug wheel and the synced trigger and bool.</summary>
    public class AnimationSyncTests : GameTest
    {
        /// <summary>
        /// Two states, A and B, linked by the Go and Back triggers.
        /// </summary>
        static Animator Machine(Animator animator)
        {
            animator.AddState("A");
            animator.AddState("B");
            animator.AddTransition("A", "B", "Go");
            animator.AddTransition("B", "A", "Back");
            Engine.Step();
            return animator;
        }

        static bool In(Animator animator, string state) => animator.GetCurrentAnimatorStateInfo(0).IsName(state);

        [Fact]
        public void TheMouseWheelStepsAnAnimatorForwardAndBack()
        {
            var animator = Machine(Add<Animator>("AnimatorDebug"));
            // The commands' output is discarded; only the animator state is checked.
            var host = new Commands(System.IO.TextWriter.Null);
            // A positive wheel value moves A to B, and a negative one moves back to A.
            host.Run("key Mouse ScrollWheel=1 1");
            Assert.True(In(animator, "B"));
            host.Run("key Mouse ScrollWheel=-1 1");
            Assert.True(In(animator, "A"));
        }

        [Fact]
        public void TheSyncedTriggerAndBoolReachTheAnimator()
        {
            var syncer = Add<AnimationSyncer>();
            syncer.animator = Machine(syncer.gameObject.AddComponent<Animator>());
            Host("press AnimationSyncer.RPC_SetTrigger Go");
            Assert.True(In(syncer.animator, "B"));
            Host("press AnimationSyncer.RPC_SetBool sitting true");
            Assert.True(syncer.animator.GetBool("sitting"));
        }
    }
}
