/*
 * Checks that MouseLook turns its yaw and pitch transforms by the mouse axes, scaled by the saved
 * ViewSensitivity, with the pitch clamped.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MouseLookTests : GameTest
    {
        [Fact]
        public void MouseTurnsYawAndClampedPitchScaledByTheSavedSensitivity()
        {
            PlayerPrefs.SetFloat("ViewSensitivity", 0.5f);
            var look = Add<MouseLook>();
            var yaw = (Transform)Serialized.Get(look, "yawTransform");
            var pitch = (Transform)Serialized.Get(look, "pitchTransform");
            Input.SetAxis("Mouse X", 10);
            Input.SetAxis("Mouse Y", 50);
            Engine.Step();
            Engine.Step();
            Input.SetAxis("Mouse X", 0);
            Input.SetAxis("Mouse Y", 0);
            // The third step has both axes at zero, so it adds nothing to the turn.
            Engine.Step();
            Assert.Equal(20f, yaw.localEulerAngles.y, 2);
            // Moving the mouse forward looks up: -80 degrees about x.
            Assert.Equal(280f, pitch.localEulerAngles.x, 2);
            Assert.True(pitch.forward.y > 0.9f);
        }
    }
}
