/*
 * Checks the planar mirror's reflection camera, which is read from the mirror's private
 * _reflectionCam field. The tests cover where the camera sits and faces for a given eye, the
 * target texture and projection it renders with, what happens when the mirror is switched off in
 * the middle of a frame, and that rendering stops while the mirror is out of view.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MirrorTests : MenuTest
    {
        static PlanarMirrorURP Mirror => Object.FindObjectOfType<PlanarMirrorURP>();
        /// <summary>
        /// Read through the field on every access, because the camera can be null after the mirror
        /// has been disabled.
        /// </summary>
        static Camera Reflection => (Camera)Serialized.Get(Mirror, "_reflectionCam");

        [Fact]
        public void TheReflectionCameraSitsMirroredAcrossThePlaneAndRendersIntoTheMirrorsTexture()
        {
            var eye = Camera.main.transform;
            eye.SetPositionAndRotation(new Vector3(1, 1.5f, 2), Quaternion.Euler(0, 10, 0));
            Host("wait 0.1");

            // The mirror faces back along -z at z = 5: the eye 3 m in front sits 3 m behind it.
            Assert.True(Vector3.Distance(new Vector3(1, 1.5f, 8), Reflection.transform.position) < 1e-4f);
            // The reflected forward is the eye's forward mirrored about the plane normal (0, 0,
            // -1), which flips only its z.
            Assert.True(Vector3.Distance(Vector3.Reflect(eye.forward, new Vector3(0, 0, -1)), Reflection.transform.forward) < 1e-4f);
            Assert.True(Reflection.renderCount > 0);
            // Mirroring flips the winding of triangles, so culling is inverted for the reflection
            // render only, and the global flag is back to normal afterwards.
            Assert.True(Reflection.lastRenderInvertCulling);
            Assert.False(GL.invertCulling);

            var target = Reflection.lastRenderTarget;
            Assert.Equal((960, 540), (target.width, target.height));
            var block = new MaterialPropertyBlock();
            Mirror.GetComponent<Renderer>().GetPropertyBlock(block);
            // The render texture the camera drew into must be the same object that the mirror's
            // renderer receives as _MirrorTex through its property block.
            Assert.Same(target, block.GetTexture(Shader.PropertyToID("_MirrorTex")));

            // The oblique near plane lies on the mirror (2 cm in front of it): points there land on the near clip.
            var clip = Reflection.lastRenderProjection * Reflection.lastRenderWorldToCamera;
            foreach (var onPlane in new[] { new Vector3(0, 1, 4.98f), new Vector3(2, 0.5f, 4.98f) })
            {
                Vector4 p = clip * new Vector4(onPlane.x, onPlane.y, onPlane.z, 1);
                // The near plane maps to a z/w of -1 in clip space, so points lying on the oblique
                // plane give -1 to three places.
                Assert.Equal(-1f, p.z / p.w, 3);
            }
            // The room in front of the mirror is reflected; what stands behind it is clipped away.
            Vector4 room = clip * new Vector4(1, 1, 4, 1), behind = clip * new Vector4(1, 1, 6, 1);
            Assert.InRange(room.z / room.w, -1f, 1f);
            // A point at z = 6 lies beyond the mirror at 5, so its depth falls below -1, in front
            // of the near clip.
            Assert.True(behind.z / behind.w < -1f);
        }

        [Fact]
        public void AMirrorSwitchedOffAfterItQueuedItsRenderLeavesNoCameraAndRendersWhenBack()
        {
            var mirror = Mirror;
            Camera Own() => (Camera)Serialized.Get(mirror, "_reflectionCam");
            Host("wait 0.1");
            // The helper runs its action in LateUpdate, so the mirror is disabled after it has
            // already queued its render for that frame.
            var after = new GameObject("After LateUpdate").AddComponent<AfterLateUpdate>();
            after.act = () => mirror.enabled = false;
            Engine.Step();
            // Unity's == operator makes a destroyed camera compare equal to null.
            Assert.True(Own() == null);

            mirror.enabled = true;
            // This time the whole GameObject is deactivated instead. After it is reactivated, the
            // mirror must get a camera again and render.
            after.act = () => mirror.gameObject.SetActive(false);
            Engine.Step();
            mirror.gameObject.SetActive(true);
            Host("wait 0.1");
            Assert.True(Own().renderCount > 0);
        }

        /// <summary>
        /// Runs act at most once, in its next LateUpdate, and then clears it so later frames do
        /// nothing.
        /// </summary>
        class AfterLateUpdate : MonoBehaviour
        {
            public System.Action act;
            void LateUpdate() { act?.Invoke(); act = null; }
        }

        [Fact]
        public void AMirrorOutOfViewKeepsItsLastReflection()
        {
            Host("wait 0.1");
            int renders = Reflection.renderCount;
            // Turning the eye 180 degrees puts the mirror behind it, so no new renders happen in
            // the next half second.
            Camera.main.transform.rotation = Quaternion.Euler(0, 180, 0);
            Host("wait 0.5");
            Assert.Equal(renders, Reflection.renderCount);
        }
    }
}
