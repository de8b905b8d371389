// Stand-in for UnityEngine Camera: holds the camera state, derives view/projection matrices from the transform and field of view (real math, incl. the oblique clip plane), and records each Render() call.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum StereoTargetEyeMask { None = 0, Both = 3 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public bool useOcclusionCulling = true;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
        public RenderTexture targetTexture;

        Matrix4x4? customWorldToCamera, customProjection, customCulling;

        // What the last Render() drew with: tests and the host read these.
        public int renderCount { get; private set; }
        public RenderTexture lastRenderTarget { get; private set; }
        public Matrix4x4 lastRenderWorldToCamera { get; private set; }
        public Matrix4x4 lastRenderProjection { get; private set; }
        public int lastRenderCullingMask { get; private set; }
        public bool lastRenderInvertCulling { get; private set; }

        public static Camera main =>
            FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// With no viewport rect here, the camera always covers its whole target, whereas Unity
        /// scales pixelWidth and pixelHeight by Camera.rect.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (customWorldToCamera.HasValue) return customWorldToCamera.Value;
                var view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * view;
            }
            set => customWorldToCamera = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => customProjection = value;
        }

        public Matrix4x4 cullingMatrix
        {
            get => customCulling ?? projectionMatrix * worldToCameraMatrix;
            set => customCulling = value;
        }

        public void ResetWorldToCameraMatrix() => customWorldToCamera = null;
        public void ResetProjectionMatrix() => customProjection = null;
        public void ResetCullingMatrix() => customCulling = null;

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            cullingMask = other.cullingMask;
            useOcclusionCulling = other.useOcclusionCulling;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            stereoTargetEye = other.stereoTargetEye;
            targetTexture = other.targetTexture;
            enabled = other.enabled;
            gameObject.layer = other.gameObject.layer;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        /// <summary>
        /// Unlike Unity, nothing is drawn: between the pipeline's begin and end camera events, this
        /// only records the matrices, mask and target a render would use.
        /// </summary>
        public void Render()
        {
            RenderPipelineManager.RaiseBeginCamera(this);
            renderCount++;
            lastRenderTarget = targetTexture;
            lastRenderWorldToCamera = worldToCameraMatrix;
            lastRenderProjection = projectionMatrix;
            lastRenderCullingMask = cullingMask;
            lastRenderInvertCulling = GL.invertCulling;
            if (targetTexture != null) targetTexture.RecordRender(this);
            RenderPipelineManager.RaiseEndCamera(this);
        }
    }

    public static class GL
    {
        public static bool invertCulling;
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) =>
            CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);

        // Gribb-Hartmann: left, right, bottom, top, near, far; normals point inside.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
        {
            var planes = new Plane[6];
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] rows = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            for (int i = 0; i < 6; i++)
            {
                var n = new Vector3(rows[i].x, rows[i].y, rows[i].z);
                float len = n.magnitude;
                planes[i] = new Plane(n / len, rows[i].w / len);
            }
            return planes;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                var n = p.normal;
                var e = bounds.extents;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (p.GetDistanceToPoint(bounds.center) + r < 0f) return false;
            }
            return true;
        }
    }
}
