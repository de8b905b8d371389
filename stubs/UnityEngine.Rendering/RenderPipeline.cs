// Stand-in for UnityEngine.Rendering's pipeline entry points: the active pipeline asset, RenderPipelineManager's camera events, and render requests handed to the pipeline (which renders the camera through Camera.Render).
using System;

namespace UnityEngine.Rendering
{
    public enum TextureDimension { None = 0, Tex2D = 2 }
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1 }

    public struct ScriptableRenderContext { }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        // The game is a URP project: its pipeline asset is active unless the host sets another.
        public static RenderPipelineAsset defaultRenderPipeline { get; set; } = Universal.UniversalRenderPipelineAsset.Create();
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline ?? defaultRenderPipeline;
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        internal static void RaiseBeginCamera(Camera camera) => beginCameraRendering?.Invoke(new ScriptableRenderContext(), camera);
        internal static void RaiseEndCamera(Camera camera) => endCameraRendering?.Invoke(new ScriptableRenderContext(), camera);
    }

    public abstract class RenderPipeline
    {
        // The pipeline here is URP: it takes single-camera requests that name a destination texture.
        public static bool SupportsRenderRequest<RequestData>(Camera camera, RequestData data) =>
            camera != null && data is Universal.UniversalRenderPipeline.SingleCameraRequest r && r.destination != null;

        public static void SubmitRenderRequest<RequestData>(Camera camera, RequestData data)
        {
            if (!SupportsRenderRequest(camera, data)) throw new ArgumentException("Render request not supported by the active pipeline");
            var request = data as Universal.UniversalRenderPipeline.SingleCameraRequest;
            var previous = camera.targetTexture;
            camera.targetTexture = request.destination;
            try { Universal.UniversalRenderPipeline.RenderSingleCamera(new ScriptableRenderContext(), camera); }
            finally { camera.targetTexture = previous; }
        }
    }

    public class LensFlareComponentSRP : Behaviour { }
}
