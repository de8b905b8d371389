using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class JoystickTests : GameTest
    {
        [Fact]
        public void ControllerMovesAlongItsOwnAxesByTheStickAtItsSpeed()
        {
            var controller = Add<bl_ControllerExample>("Speed=2");
            var stick = (bl_Joystick)Serialized.Get(controller, "Joystick");
            controller.transform.rotation = Quaternion.Euler(0, 90, 0);
            stick.Horizontal = 1;
            stick.Vertical = 0.5f;
            Engine.Run(1f);
            var p = controller.transform.position;
            Assert.Equal(1f, p.x, 2);
            Assert.Equal(-2f, p.z, 2);
            Assert.Equal(0f, p.y, 4);
        }

        [Fact]
        public void TouchPositionIsTheMouseOnAnOverlayAndOnTheCanvasPlaneForACameraCanvas()
        {
            var canvas = Add<Canvas>();
            canvas.transform.position = new Vector3(0, 0, 10);
            Input.mousePosition = new Vector3(300, 200, 0);
            Assert.Equal(new Vector3(300, 200, 0), canvas.TouchPosition(0));
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            Assert.Equal(new Vector3(300, 200, 10), canvas.TouchPosition(0));
            canvas.renderMode = RenderMode.WorldSpace;
            Assert.Equal(Vector3.zero, canvas.TouchPosition(0));
        }
    }
}
