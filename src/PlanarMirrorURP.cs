/*
 * Renders a planar reflection for the attached renderer in Play Mode and feeds it to the
 * renderer's material. Each frame, LateUpdate queues at most one end-of-frame coroutine. When the
 * source camera can see the renderer's bounds, that coroutine makes sure a hidden reflection
 * camera and a render texture sized to the source camera exist. It then copies the source camera's
 * settings and URP data onto the reflection camera and renders the mirrored view, with an oblique
 * near plane, into the texture. The texture is bound through a MaterialPropertyBlock under a
 * configurable property, with black bound on enable, and disabling destroys both the camera and
 * the texture.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections;
using System.Reflection;

/// <summary>
/// ExecuteAlways makes OnEnable and OnDisable run in the editor as well, so the hidden camera and
/// the black texture are set up there too; LateUpdate returns outside Play Mode, so no reflection
/// is rendered in edit mode.
/// </summary>
[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(Renderer))]
public class PlanarMirrorURP : MonoBehaviour
{
    /// <summary>
    /// Chooses which axis of the transform is the mirror normal; Custom goes through
    /// TransformDirection on customNormalLocal.
    /// </summary>
    public enum NormalAxis
    {
        Forward,
        Up,
        Right,
        Custom
    }

    [Header("Source Camera")]
    [Tooltip("If null in Play Mode, uses Camera.main.")]
    public Camera sourceCamera;

    [Header("Mirror Plane")]
    [Tooltip("Quad usually = Forward (+Z). Plane primitive usually = Up (+Y).")]
    public NormalAxis normalAxis = NormalAxis.Forward;

    /// <summary>
    /// A zero vector here makes RenderReflection return before rendering, because the normal's
    /// squared length falls below 1e-6.
    /// </summary>
    [Tooltip("Used only when NormalAxis = Custom. Interpreted in local space.")]
    public Vector3 customNormalLocal = Vector3.forward;

    [Tooltip("If the pivot is not on the mirror plane, set this to a local-space point on the plane.")]
    public Vector3 planePointLocalOffset = Vector3.zero;

    [Header("Quality")]
    [Range(0.1f, 1f)] public float resolutionScale = 0.5f;

    [Header("Culling")]
    [Tooltip("Exclude the mirror layer here to prevent recursive rendering.")]
    public LayerMask reflectionMask = ~0;

    [Header("Clipping")]
    [Tooltip("Pushes the clip plane slightly to avoid z-fighting near the mirror surface.")]
    public float clipPlaneOffset = 0.02f;

    [Header("Camera Options")]
    public bool reflectSkybox = true;
    /// <summary>
    /// Applied both when the reflection camera is created and on every settings copy.
    /// </summary>
    public bool disablePostProcessing = true;
    public bool disableShadows = true;

    [Header("URP Renderer Selection")]
    [Tooltip(">= 0 forces a specific URP Renderer index. -1 tries to match the source camera, else uses URP default.")]
    public int rendererIndexOverride = -1;

    [Header("Material Binding")]
    public string textureProperty = "_MirrorTex";

    private Renderer _renderer;
    private MaterialPropertyBlock _mpb;

    private Camera _reflectionCam;
    private UniversalAdditionalCameraData _reflectionCamData;

    private RenderTexture _rt;
    private int _texId;
    /// <summary>
    /// Holds the frame number of the last LateUpdate, so a second call in the same frame schedules
    /// nothing.
    /// </summary>
    private int _queuedFrame = -1;
    /// <summary>
    /// True while a RenderAtEndOfFrame coroutine is pending, which keeps at most one coroutine
    /// alive.
    /// </summary>
    private bool _queuedEndOfFrame;

    private void OnEnable()
    {
        _renderer = GetComponent<Renderer>();
        if (_mpb == null) _mpb = new MaterialPropertyBlock();

        _texId = Shader.PropertyToID(textureProperty);

        EnsureReflectionCamera();
        // Binds black so the material has a defined texture until the first reflection is
        // rendered.
        ApplyMaterialTexture(Texture2D.blackTexture);
    }

    private void OnDisable()
    {
        // The pending coroutine is stopped before Cleanup destroys the camera and texture it would
        // use; the flag is reset so the next LateUpdate after re-enabling can queue again.
        StopAllCoroutines();
        _queuedEndOfFrame = false;
        Cleanup();
    }

    private void LateUpdate()
    {
        if (!Application.isPlaying)
            return;

        if (_queuedFrame == Time.frameCount)
            return;

        _queuedFrame = Time.frameCount;

        if (!_queuedEndOfFrame)
        {
            _queuedEndOfFrame = true;
            StartCoroutine(RenderAtEndOfFrame());
        }
    }

    private IEnumerator RenderAtEndOfFrame()
    {
        // Resumes after the frame's cameras have rendered, and the flag is cleared first so the
        // next frame can queue another render even if this one exits early.
        yield return new WaitForEndOfFrame();
        _queuedEndOfFrame = false;

        Camera src = (sourceCamera != null) ? sourceCamera : Camera.main;
        if (src == null || _renderer == null)
            yield break;

        var frustumPlanes = GeometryUtility.CalculateFrustumPlanes(src);
        // When the mirror is off screen nothing is rendered, and the texture keeps its last
        // contents.
        if (!GeometryUtility.TestPlanesAABB(frustumPlanes, _renderer.bounds))
            yield break;

        // The camera must exist before CopyCameraSettings, and _rt before RenderReflection, which
        // uses it as the render destination.
        EnsureReflectionCamera();
        EnsureRenderTexture(src);
        CopyCameraSettings(src);
        RenderReflection(src);
    }

    private Vector3 GetPlaneNormalWS()
    {
        switch (normalAxis)
        {
            case NormalAxis.Forward: return transform.forward;
            case NormalAxis.Up: return transform.up;
            case NormalAxis.Right: return transform.right;
            default: return transform.TransformDirection(customNormalLocal);
        }
    }

    private Vector3 GetPlanePointWS()
    {
        return transform.TransformPoint(planePointLocalOffset);
    }

    private void EnsureReflectionCamera()
    {
        if (_reflectionCam != null)
            return;

        var go = new GameObject(name + "_PlanarMirrorCamera");
        go.hideFlags = HideFlags.HideAndDontSave;

        _reflectionCam = go.AddComponent<Camera>();
        _reflectionCam.enabled = false;
        _reflectionCam.stereoTargetEye = StereoTargetEyeMask.None;

        _reflectionCamData = go.AddComponent<UniversalAdditionalCameraData>();
        _reflectionCamData.renderType = CameraRenderType.Base;
        _reflectionCamData.renderPostProcessing = !disablePostProcessing;
        _reflectionCamData.renderShadows = !disableShadows;
        _reflectionCamData.antialiasing = AntialiasingMode.None;
        _reflectionCamData.allowXRRendering = false;
    }

    /// <summary>
    /// The texture is rebuilt only when the scaled size changes, for example after the source
    /// camera is resized or resolutionScale is edited.
    /// </summary>
    private void EnsureRenderTexture(Camera src)
    {
        int w = Mathf.Max(1, Mathf.RoundToInt(src.pixelWidth * resolutionScale));
        int h = Mathf.Max(1, Mathf.RoundToInt(src.pixelHeight * resolutionScale));

        if (_rt != null && _rt.width == w && _rt.height == h)
            return;

        if (_rt != null)
        {
            _rt.Release();
            DestroySafe(_rt);
            _rt = null;
        }

        // Uses a 16-bit depth buffer, no MSAA and no mips; the sRGB flag follows whether the
        // project uses linear color space.
        var desc = new RenderTextureDescriptor(w, h, RenderTextureFormat.ARGB32, 16)
        {
            msaaSamples = 1,
            useMipMap = false,
            autoGenerateMips = false,
            sRGB = (QualitySettings.activeColorSpace == ColorSpace.Linear),
            dimension = TextureDimension.Tex2D,
            volumeDepth = 1
        };

        _rt = new RenderTexture(desc)
        {
            name = name + "_PlanarMirrorRT",
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };

        _rt.Create();
        // The new texture is a different object, so it has to be rebound to the material.
        ApplyMaterialTexture(_rt);
    }

    private void CopyCameraSettings(Camera src)
    {
        // CopyFrom also copies the enabled state and the target texture, so both are reset
        // afterwards; the output goes through the render request, not targetTexture.
        _reflectionCam.CopyFrom(src);
        _reflectionCam.enabled = false;
        _reflectionCam.targetTexture = null;

        _reflectionCam.cullingMask = reflectionMask;
        _reflectionCam.useOcclusionCulling = false; // reflected frustum does not match source-camera occlusion
        _reflectionCam.stereoTargetEye = StereoTargetEyeMask.None;

        if (!reflectSkybox)
        {
            _reflectionCam.clearFlags = CameraClearFlags.SolidColor;
            _reflectionCam.backgroundColor = Color.black;
        }

        // Renderer choice: an override of 0 or more wins; otherwise the index whose renderer
        // instance matches the source camera's; otherwise the asset's default. With no URP asset
        // and no override the index stays -1 and SetRenderer is not called.
        var srcData = src.GetUniversalAdditionalCameraData();
        if (srcData != null && _reflectionCamData != null)
        {
            _reflectionCamData.renderType = CameraRenderType.Base;

            var urpAsset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;

            int rendererIndex = -1;
            if (rendererIndexOverride >= 0)
            {
                rendererIndex = rendererIndexOverride;
            }
            else if (urpAsset != null)
            {
                rendererIndex = FindRendererIndex(urpAsset, srcData.scriptableRenderer);
            }

            if (rendererIndex < 0 && urpAsset != null)
                rendererIndex = GetDefaultRendererIndex(urpAsset);

            if (rendererIndex >= 0)
                _reflectionCamData.SetRenderer(rendererIndex);

            _reflectionCamData.volumeLayerMask = srcData.volumeLayerMask;
            _reflectionCamData.volumeTrigger = srcData.volumeTrigger;
            _reflectionCamData.renderPostProcessing = !disablePostProcessing;
            _reflectionCamData.renderShadows = !disableShadows;
            _reflectionCamData.allowXRRendering = false;
        }
    }

    private void RenderReflection(Camera src)
    {
        Vector3 pointWS = GetPlanePointWS();
        Vector3 normalWS = GetPlaneNormalWS();

        if (normalWS.sqrMagnitude < 1e-6f)
            return;

        normalWS.Normalize();

        // The plane is stored as n·x + d = 0; for normal (0,1,0) through (0,2,0), d = -2, which is
        // the plane y = 2.
        float d = -Vector3.Dot(normalWS, pointWS);
        var reflectionPlane = new Vector4(normalWS.x, normalWS.y, normalWS.z, d);

        Matrix4x4 reflectionMatrix = CalculateReflectionMatrix(reflectionPlane);

        Vector3 camPosWS = src.transform.position;
        Vector3 camFwdWS = src.transform.forward;
        Vector3 camUpWS = src.transform.up;

        // With the plane y = 2, a camera at (0,5,0) has a signed distance of 3 and is mirrored to
        // (0,-1,0); forward and up are reflected the same way.
        Vector3 reflectedPos = ReflectPoint(camPosWS, pointWS, normalWS);
        Vector3 reflectedFwd = Vector3.Reflect(camFwdWS, normalWS);
        Vector3 reflectedUp = Vector3.Reflect(camUpWS, normalWS);

        _reflectionCam.transform.SetPositionAndRotation(
            reflectedPos,
            Quaternion.LookRotation(reflectedFwd, reflectedUp)
        );

        // World points are mirrored first and then seen through the source camera's view, which
        // flips handedness and triangle winding.
        Matrix4x4 reflectedWorldToCam = src.worldToCameraMatrix * reflectionMatrix;

        // The clip plane is expressed in the reflected camera's space with sideSign 1, so geometry
        // on the side the normal points to is kept.
        Vector4 clipPlaneCamSpace = CameraSpacePlane(reflectedWorldToCam, pointWS, normalWS, 1f, clipPlaneOffset);

        Matrix4x4 projectionMatrix = src.projectionMatrix;
        // Replaces the near plane with the mirror plane, so objects behind the mirror are clipped
        // out of the reflection.
        projectionMatrix = CalculateObliqueMatrix(projectionMatrix, clipPlaneCamSpace);

        bool invertCulling = GL.invertCulling;
        // Compensates for the winding flip of the mirrored view; the finally block restores the
        // previous value even if rendering throws.
        GL.invertCulling = !invertCulling;

        try
        {
            _reflectionCam.worldToCameraMatrix = reflectedWorldToCam;
            _reflectionCam.projectionMatrix = projectionMatrix;
            // Culling uses the same oblique projection and mirrored view that are used for
            // drawing.
            _reflectionCam.cullingMatrix = projectionMatrix * reflectedWorldToCam;

            var request = new UniversalRenderPipeline.SingleCameraRequest();
            request.destination = _rt;

            // If the pipeline does not support the request, nothing is drawn, but the existing
            // texture is still bound.
            if (RenderPipeline.SupportsRenderRequest(_reflectionCam, request))
            {
                RenderPipeline.SubmitRenderRequest(_reflectionCam, request);
            }

            ApplyMaterialTexture(_rt);
        }
        finally
        {
            // Returns the camera to computing its matrices from its transform and settings.
            _reflectionCam.ResetWorldToCameraMatrix();
            _reflectionCam.ResetProjectionMatrix();
            _reflectionCam.ResetCullingMatrix();
            GL.invertCulling = invertCulling;
        }
    }

    private void ApplyMaterialTexture(Texture texture)
    {
        if (_renderer == null)
            return;

        // Reads the block first, so other properties already set on this renderer are kept.
        _renderer.GetPropertyBlock(_mpb);
        _mpb.SetTexture(_texId, texture != null ? texture : Texture2D.blackTexture);
        _renderer.SetPropertyBlock(_mpb);
    }

    private static Vector3 ReflectPoint(Vector3 point, Vector3 planePoint, Vector3 planeNormal)
    {
        // Signed distance of the point from the plane; subtracting twice that distance along the
        // normal gives the mirrored point.
        float d = Vector3.Dot(planeNormal, point - planePoint);
        return point - 2f * d * planeNormal;
    }

    /// <summary>
    /// Builds I - 2nnᵀ plus a translation of -2w·n for a unit normal; for the plane (0,1,0,-2), m11
    /// = -1 and m13 = 4, so y = 5 maps to -1.
    /// </summary>
    private static Matrix4x4 CalculateReflectionMatrix(Vector4 plane)
    {
        var reflection = Matrix4x4.identity;

        reflection.m00 = 1f - 2f * plane.x * plane.x;
        reflection.m01 = -2f * plane.x * plane.y;
        reflection.m02 = -2f * plane.x * plane.z;
        reflection.m03 = -2f * plane.w * plane.x;

        reflection.m10 = -2f * plane.y * plane.x;
        reflection.m11 = 1f - 2f * plane.y * plane.y;
        reflection.m12 = -2f * plane.y * plane.z;
        reflection.m13 = -2f * plane.w * plane.y;

        reflection.m20 = -2f * plane.z * plane.x;
        reflection.m21 = -2f * plane.z * plane.y;
        reflection.m22 = 1f - 2f * plane.z * plane.z;
        reflection.m23 = -2f * plane.w * plane.z;

        reflection.m30 = 0f;
        reflection.m31 = 0f;
        reflection.m32 = 0f;
        reflection.m33 = 1f;

        return reflection;
    }

    private static Vector4 CameraSpacePlane(Matrix4x4 worldToCamera, Vector3 position, Vector3 normal, float sideSign, float offset)
    {
        Vector3 offsetPos = position + normal * offset;
        Vector3 cameraPos = worldToCamera.MultiplyPoint(offsetPos);
        Vector3 cameraNormal = worldToCamera.MultiplyVector(normal).normalized * sideSign;
        // The w component places the plane so that the offset point lies on it in camera space.
        return new Vector4(cameraNormal.x, cameraNormal.y, cameraNormal.z, -Vector3.Dot(cameraPos, cameraNormal));
    }

    // Unity helper semantics: return 1 for zero or positive, -1 for negative.
    private static float Sign(float value)
    {
        return (value >= 0f) ? 1f : -1f;
    }

    /// <summary>
    /// Uses the inverse projection to find the frustum corner q opposite the clip plane, scales the
    /// plane so that its dot product with q is 2, and then writes it into the third row (elements
    /// 2, 6, 10 and 14) minus the fourth row. This makes the near plane match the clip plane.
    /// </summary>
    private static Matrix4x4 CalculateObliqueMatrix(Matrix4x4 projection, Vector4 clipPlaneCameraSpace)
    {
        Vector4 q = projection.inverse * new Vector4(
            Sign(clipPlaneCameraSpace.x),
            Sign(clipPlaneCameraSpace.y),
            1f,
            1f
        );

        Vector4 c =
            clipPlaneCameraSpace * (2f / Vector4.Dot(clipPlaneCameraSpace, q));

        projection[2] = c.x - projection[3];
        projection[6] = c.y - projection[7];
        projection[10] = c.z - projection[11];
        projection[14] = c.w - projection[15];

        return projection;
    }

    private static int GetDefaultRendererIndex(UniversalRenderPipelineAsset asset)
    {
        // Reads a non-public field through reflection and falls back to index 0 when the field is
        // absent or is not an int.
        var f = typeof(UniversalRenderPipelineAsset).GetField("m_DefaultRendererIndex",
            BindingFlags.Instance | BindingFlags.NonPublic);
        if (f != null)
        {
            object v = f.GetValue(asset);
            if (v is int i) return i;
        }
        return 0;
    }

    private static int GetRendererCount(UniversalRenderPipelineAsset asset)
    {
        // Falls back to a count of 1, so FindRendererIndex still checks index 0.
        var f = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList",
            BindingFlags.Instance | BindingFlags.NonPublic);
        if (f != null)
        {
            var arr = f.GetValue(asset) as ScriptableRendererData[];
            if (arr != null) return arr.Length;
        }
        return 1;
    }

    /// <summary>
    /// Compares renderer instances and returns -1 when either argument is null or no index matches.
    /// </summary>
    private static int FindRendererIndex(UniversalRenderPipelineAsset asset, ScriptableRenderer target)
    {
        if (asset == null || target == null) return -1;
        int count = Mathf.Max(1, GetRendererCount(asset));
        for (int i = 0; i < count; i++)
        {
            if (asset.GetRenderer(i) == target)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Nulls every reference, so EnsureReflectionCamera and EnsureRenderTexture rebuild both
    /// objects on the next enable or render.
    /// </summary>
    private void Cleanup()
    {
        if (_reflectionCam != null)
        {
            DestroySafe(_reflectionCam.gameObject);
            _reflectionCam = null;
            _reflectionCamData = null;
        }

        if (_rt != null)
        {
            _rt.Release();
            DestroySafe(_rt);
            _rt = null;
        }
    }

    /// <summary>
    /// Destroy is deferred and works only in Play Mode, so edit mode uses DestroyImmediate.
    /// </summary>
    private static void DestroySafe(Object obj)
    {
        if (obj == null) return;
        if (Application.isPlaying) Destroy(obj);
        else DestroyImmediate(obj);
    }
}
