// Stand-in for UnityEngine Material, Shader and MaterialPropertyBlock: named properties (colours, floats, textures) kept in a dictionary by property id, and shader keywords.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MaterialGlobalIlluminationFlags { None = 0, EmissiveIsBlack = 4 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        /// <summary>
        /// Unlike Unity, which returns null for a shader it can't find, any name gives a shader,
        /// made on first request and cached.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> properties = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();
        internal Renderer instanceOf;

        public Shader shader;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            globalIlluminationFlags = source.globalIlluminationFlags;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        T Get<T>(int id) => properties.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, object> properties = new Dictionary<int, object>();

        public void SetTexture(int id, Texture value) => properties[id] = value;
        public Texture GetTexture(int id) => properties.TryGetValue(id, out var v) ? v as Texture : null;
    }
}
