// Stand-in for UnityEngine.Rendering.Universal (URP): the pipeline asset with its renderer list, per-camera URP data, single-camera render requests (rendered through Camera.Render), ColorAdjustments and DecalProjector state.
using System;

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base }
    public enum AntialiasingMode { None }

    public class ScriptableRenderer
    {
        public ScriptableRendererData data { get; }
        public ScriptableRenderer(ScriptableRendererData data) => this.data = data;
    }

    public class ScriptableRendererData : ScriptableObject
    {
        ScriptableRenderer renderer;
        internal ScriptableRenderer Renderer => renderer ??= new ScriptableRenderer(this);
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        ScriptableRendererData[] m_RendererDataList = { new ScriptableRendererData() };
        int m_DefaultRendererIndex;

        public static UniversalRenderPipelineAsset Create(params ScriptableRendererData[] rendererData)
        {
            var asset = CreateInstance<UniversalRenderPipelineAsset>();
            if (rendererData != null && rendererData.Length > 0) asset.m_RendererDataList = rendererData;
            return asset;
        }

        public ScriptableRenderer GetRenderer(int index)
        {
            if (index == -1) index = m_DefaultRendererIndex;
            if (index < 0 || index >= m_RendererDataList.Length || m_RendererDataList[index] == null)
            {
                Debug.LogWarning("Renderer at index " + index + " is missing, falling back to the default renderer");
                index = m_DefaultRendererIndex;
            }
            return m_RendererDataList[index].Renderer;
        }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        int rendererIndex = -1;

        public CameraRenderType renderType = CameraRenderType.Base;
        public bool renderPostProcessing;
        public bool renderShadows = true;
        public AntialiasingMode antialiasing = AntialiasingMode.None;
        public bool allowXRRendering = true;
        public LayerMask volumeLayerMask = 1;
        public Transform volumeTrigger;

        public void SetRenderer(int index) => rendererIndex = index;
        public ScriptableRenderer scriptableRenderer =>
            (GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset)?.GetRenderer(rendererIndex);
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public class UniversalRenderPipeline : RenderPipeline
    {
        public class SingleCameraRequest
        {
            public RenderTexture destination;
        }

        /// <summary>
        /// The context is ignored and Camera.Render does the work. URP itself renders through the
        /// context with its own renderer.
        /// </summary>
        public static void RenderSingleCamera(ScriptableRenderContext context, Camera camera) => camera.Render();
    }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public class DecalProjector : Behaviour
    {
        public Material material;
    }
}
