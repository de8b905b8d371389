using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The animator helpers outside a level: the debug wheel and the synced trigger and bool (job 32).</summary>
    public class AnimationSyncTests : GameTest
    {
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
            Animator animator = null;
            Engine.Build(() =>
            {
                var go = new GameObject("Debug");
                animator = go.AddComponent<Animator>();
                go.AddComponent<AnimatorDebug>();
            });
            Machine(animator);
            var host = new Commands(System.IO.TextWriter.Null);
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
            syncer.RPC_SetTrigger("Go");
            Engine.Step();
            Assert.True(In(syncer.animator, "B"));
            syncer.RPC_SetBool("sitting", true);
            Assert.True(syncer.animator.GetBool("sitting"));
        }
    }
}
