// Stand-in for UnityEngine Renderer, MeshRenderer and SkinnedMeshRenderer: shared and per-renderer (instanced) materials, a property block, enabled, and world bounds from the transform.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static Material defaultMaterial;
        // A placed renderer starts with the engine's default material, as scene objects do.
        Material[] shared = { defaultMaterial ??= new Material(Shader.Find("Standard")) { name = "Default-Material" } };
        Dictionary<int, object> block = new Dictionary<int, object>();

        public bool enabled { get; set; } = true;
        internal override bool IsEnabled => enabled;

        // Local box the renderer's mesh fills (a unit cube/quad by default); bounds is its world AABB.
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => WorldBounds.Of(transform, localBounds.center, localBounds.size);

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set => sharedMaterials = shared.Length > 1 ? new[] { value }.Concat(shared.Skip(1)).ToArray() : new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Like Unity: reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get
            {
                if (shared.Length == 0) return null;
                return Instanced()[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get => (Material[])Instanced().Clone();
            set => sharedMaterials = value;
        }

        Material[] Instanced()
        {
            if (shared.All(m => m == null || m.instanceOf == this)) return shared;
            shared = shared.Select(m => m == null || m.instanceOf == this ? m
                : new Material(m) { name = m.name + " (Instance)", instanceOf = this }).ToArray();
            return shared;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.properties = new Dictionary<int, object>(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) =>
            block = properties == null ? new Dictionary<int, object>() : new Dictionary<int, object>(properties.properties);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }
}
