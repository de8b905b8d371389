/*
 * Checks the joystick controller and the Canvas TouchPosition extension in a fresh game started in
 * the Menu. Add builds components through the host's commands. Host runs input command lines, such
 * as holding the mouse button at a set pointer position. The assertions follow how the pointer
 * maps onto the controller's own axes and how touches are read for each canvas mode.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class JoystickTests : GameTest
    {
        [Fact]
        public void ControllerMovesAlongItsOwnAxesByThePointerHeldOnTheStick()
        {
            var controller = Add<bl_ControllerExample>("Speed=2");
            controller.transform.rotation = Quaternion.Euler(0, 90, 0);
            // The controller is turned 90° about y, so its forward is world +x and its right is
            // world -z. The pointer at (80, 40) moves it 0.8 along +x and 1.6 along -z: forward
            // and right in the pointer's 40:80 ratio, with pointer x driving right.
            Host("set Input.mousePosition 80,40,0", "key Mouse0 60");
            var p = controller.transform.position;
            Assert.Equal(0.8f, p.x, 1);
            Assert.Equal(-1.6f, p.z, 1);
            Assert.Equal(0f, p.y, 4);

            Host("set Input.mousePosition 300,0,0", "key Mouse0 60");
            // The pointer at (300, 0) leaves the controller where it was.
            Assert.Equal(p, controller.transform.position);
        }

        [Fact]
        public void TouchPositionIsTheMouseOnAnOverlayAndOnTheCanvasPlaneForACameraCanvas()
        {
            var canvas = Add<Canvas>();
            canvas.transform.position = new Vector3(0, 0, 10);
            Input.mousePosition = new Vector3(300, 200, 0);
            Assert.Equal(new Vector3(300, 200, 0), canvas.TouchPosition(0));
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            // A camera canvas takes the canvas's z (10) as depth, and a world-space canvas gives
            // zero.
            Assert.Equal(new Vector3(300, 200, 10), canvas.TouchPosition(0));
            canvas.renderMode = RenderMode.WorldSpace;
            Assert.Equal(Vector3.zero, canvas.TouchPosition(0));
        }

        [Fact]
        public void TouchPositionFollowsTheStickOwnFingerAmongSeveral()
        {
            var canvas = Add<Canvas>();
            Input.mousePosition = new Vector3(300, 200, 0);
            Input.touches = new[] { new Touch { fingerId = 0, position = new Vector2(300, 200) }, new Touch { fingerId = 1, position = new Vector2(40, 60) } };
            // Each finger id gives its own touch: id 1 is at (40, 60) though the mouse is at (300,
            // 200).
            Assert.Equal(new Vector3(40, 60, 0), canvas.TouchPosition(1));
            Assert.Equal(new Vector3(300, 200, 0), canvas.TouchPosition(0));
        }
    }
}
