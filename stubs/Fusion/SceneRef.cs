// Stand-in for Photon Fusion SceneRef: a scene named by build index or by path.
using System;

namespace Fusion
{
    public struct SceneRef : IEquatable<SceneRef>
    {
        int indexPlusOne;
        string path;

        public static SceneRef None => default;
        public static SceneRef FromIndex(int index) => new SceneRef { indexPlusOne = index + 1 };
        public static SceneRef FromPath(string path) => new SceneRef { path = path };

        public bool IsValid => indexPlusOne > 0 || !string.IsNullOrEmpty(path);
        public bool IsIndex => indexPlusOne > 0;
        public int AsIndex => indexPlusOne - 1;
        public string AsPath => path;

        public bool Equals(SceneRef other) => indexPlusOne == other.indexPlusOne && path == other.path;
        public override bool Equals(object obj) => obj is SceneRef s && Equals(s);
        public override int GetHashCode() => indexPlusOne ^ (path?.GetHashCode() ?? 0);
        public override string ToString() => IsIndex ? $"[Scene:{AsIndex}]" : IsValid ? $"[Scene:{path}]" : "[Scene:None]";
    }
}
