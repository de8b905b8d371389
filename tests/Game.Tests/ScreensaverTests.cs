/*
 * Checks the screensaver's idle timer under the default and a stored setting, driving time and
 * input through the engine and reading its serialized screen object.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScreensaverTests : GameTest
    {
        static GameObject ScreenOf(Screensaver s) => (GameObject)Serialized.Get(s, "screensaver");

        [Fact]
        public void ComesOnAfterTwoIdleMinutesAndGoesOffOnAKey()
        {
            var saver = Add<Screensaver>();
            // The default limit lies between 119 and 121 seconds; a key press turns the
            // screensaver off on the next frame.
            Engine.Run(119f);
            Assert.False(ScreenOf(saver).activeSelf);
            Engine.Run(2f);
            Assert.True(ScreenOf(saver).activeSelf);
            Input.SetKey("Space", true);
            Engine.Step();
            Assert.False(ScreenOf(saver).activeSelf);
        }

        [Fact]
        public void MouseMovementResetsTheTimerAndAStoredZeroTurnsItOff()
        {
            var saver = Add<Screensaver>();
            Engine.Run(100f);
            // One frame of mouse movement at 100 seconds restarts the count, so 100 more seconds
            // stays under the limit.
            Input.SetAxis("Mouse X", -0.5f);
            Engine.Step();
            Input.SetAxis("Mouse X", 0);
            Engine.Run(100f);
            Assert.False(ScreenOf(saver).activeSelf);

            // A stored time of 0 keeps a new screensaver off even after 300 seconds.
            PlayerPrefs.SetInt("ScreensaverTime", 0);
            var off = Add<Screensaver>();
            Engine.Run(300f);
            Assert.False(ScreenOf(off).activeSelf);
        }
    }
}
