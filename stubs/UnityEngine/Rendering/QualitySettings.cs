// Stand-in for UnityEngine QualitySettings: the project's quality levels by name, the current level, and the colour space.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ColorSpace { Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        static int level = 5;

        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
        public static RenderPipelineAsset renderPipeline { get; set; }

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) =>
            level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
