/*
 * Checks how held keys reach the networked input without a game server, so the game stays in the
 * Startup scene. Tick calls NetCallbacks.OnInput with the current runner and a fresh NetworkInput,
 * as a network tick would. It then reads back the InputData it set. Keys changes key states and
 * steps the engine twice, so the next Tick sees them. The jump test chains Preprocess results from
 * tick to tick.
 */
using Fusion;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InputTests : GameTest
    {
        public InputTests() : base(server: false) { }

        static InputData Tick()
        {
            var input = new NetworkInput();
            Object.FindObjectOfType<NetCallbacks>().OnInput(CommonVars.netRunner, input);
            // TryGet fails, and so does the test, if OnInput set no InputData.
            Assert.True(input.TryGet(out InputData data));
            return data;
        }

        static void Keys(bool down, params string[] keys)
        {
            foreach (var key in keys) Input.SetKey(key, down);
            Engine.Step();
            Engine.Step();
        }

        [Fact]
        public void HeldKeysReachTheControllerAsStatesForOneTick()
        {
            Keys(true, "W", "A", "LeftShift");
            var data = Tick();
            Assert.True(data.GetState(InputState.FORWARD));
            // A combined mask is true here with both LEFT and RUN held. The check below shows it
            // is false when one of its flags, RIGHT, is not held.
            Assert.True(data.GetState(InputState.LEFT | InputState.RUN));
            Assert.False(data.GetState(InputState.BACKWARD));
            Assert.False(data.GetState(InputState.FORWARD | InputState.RIGHT));

            Keys(false, "W", "A", "LeftShift");
            Assert.Equal(InputState.None, Tick().States);
        }

        [Fact]
        public void AJumpPressCountsOnceAfterPreprocess()
        {
            // Preprocess returns what the next tick passes back in; starting from None gives a
            // baseline with nothing pressed.
            var previous = Tick().Preprocess(InputAction.None);
            Keys(true, "Space");
            var pressed = Tick();
            previous = pressed.Preprocess(previous);
            Assert.True(pressed.GetAction(InputAction.JUMP));
            Assert.False(pressed.GetAction(InputAction.Horning));

            Keys(false, "Space");
            var next = Tick();
            next.Preprocess(previous);
            // After release and another Preprocess, jump no longer reads as pressed.
            Assert.False(next.GetAction(InputAction.JUMP));
        }
    }
}
