/*
 * Checks the simple scene movers, each added through Add with a string of field values. The tests
 * cover linear movement, local and world rotation, a networked rotator on a tilted object, jumping
 * to a pose, the pop-in scale jiggle, and the camera zoom cycling between its positions.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MoversTests : GameTest
    {
        [Fact]
        public void SimpleMoveMovesAlongItsAxisAtItsSpeed()
        {
            var mover = Add<SimpleMove>("speed=2 direction=z");
            var start = mover.transform.position;
            Engine.Run(1f);
            // At speed 2 for 1 s the mover travels 2 units along z, and x does not change.
            Assert.Equal(2f, mover.transform.position.z - start.z, 2);
            Assert.Equal(start.x, mover.transform.position.x, 4);
        }

        [Fact]
        public void SimpleRotationTurnsInLocalOrWorldSpace()
        {
            var local = Add<SimpleRotation>("direction=y speed=90");
            var world = Add<SimpleRotation>("direction=y speed=90 worldSpace=true");
            local.transform.localRotation = world.transform.localRotation = Quaternion.Euler(90, 0, 0);
            Engine.Run(1f);
            // In local space the 90 degree turn about y comes after the tilt (tilt × turn). In
            // world space it comes first (turn × tilt).
            Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, 90, 0), local.transform.rotation) < 1f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0) * Quaternion.Euler(90, 0, 0), world.transform.rotation) < 1f);
        }

        [Fact]
        public void ATiltedNetworkedRotatorTurnsAboutItsOwnUpAxis()
        {
            // The rotator is added only after a hosted game has had 15 s to start.
            Host("press UICaller.PlayPublicGame", "wait 15");
            var rotator = Add<NetworkedRotate>("speed=90");
            rotator.transform.rotation = Quaternion.Euler(0, 0, 90);
            var up = rotator.transform.up;
            Engine.Run(1f);
            // Tilted 90 degrees about z, the rotator's up points along world -x. After 1 s at 90
            // degrees per second that up is unchanged, so it spun about its own up axis.
            Assert.True(Vector3.Distance(up, rotator.transform.up) < 0.01f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, 90) * Quaternion.Euler(0, 90, 0), rotator.transform.rotation) < 1f);
        }

        [Fact]
        public void MoveToJumpsToTheChosenPose()
        {
            // Poses are separated by ";", so MoveToPos(1) picks the second pose, (1, 2, 3).
            var mover = Add<MoveTo>("poses=0,0,0;1,2,3");
            mover.MoveToPos(1);
            Assert.Equal(new Vector3(1, 2, 3), mover.transform.position);
        }

        [Fact]
        public void PopJiggleGrowsFromNothingThenShrinksBack()
        {
            var jiggle = Add<PopJiggle>("speed=1");
            Engine.Run(1f);
            // After 1 s at speed 1 the scale has grown from nothing to about 1 on x.
            Assert.Equal(1f, jiggle.transform.localScale.x, 1);
            float max = 0, min = float.MaxValue;
            for (int i = 0; i < 60; i++)
            {
                Engine.Step();
                max = Mathf.Max(max, jiggle.transform.localScale.magnitude);
                min = Mathf.Min(min, jiggle.transform.localScale.magnitude);
            }
            // For a uniform scale s the magnitude is s√3 ≈ 1.73s, so 2 to 2.05 is about 1.15 to
            // 1.18 per axis, and 1.75 to 1.8 is about 1.01 to 1.04.
            Assert.InRange(max, 2f, 2.05f);
            Assert.InRange(min, 1.75f, 1.8f);
        }

        [Fact]
        public void CamZoomEasesToTheNextPositionAndWrapsAround()
        {
            var zoom = Add<CamZoom>("positions=0,0,0;0,0,4");
            // The move from index 0 to index 1 takes z from 0 to 4. It is only part way there
            // after 0.1 s and has arrived after 10 s.
            zoom.GoToNextZoomPos();
            Engine.Run(0.1f);
            float partWay = zoom.transform.localPosition.z;
            Assert.True(partWay > 0 && partWay < 4);
            Engine.Run(10f);
            Assert.Equal(4f, zoom.transform.localPosition.z, 3);
            // From the last position the next one wraps back to the first, at z = 0.
            zoom.GoToNextZoomPos();
            Engine.Run(10f);
            Assert.Equal(0f, zoom.transform.localPosition.z, 3);
        }
    }
}
