// Stand-in for UnityEngine.SceneManagement: the build list registered by the host (Engine.AddScene);
// loading a scene destroys what is not DontDestroyOnLoad and runs the scene's builder.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        Engine.SceneInfo Info => Engine.scenes.TryGetValue(handle, out var s) ? s : null;
        public string name => Info?.name;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneHandle);

        internal static bool Matches(Engine.SceneInfo s, string nameOrPath) =>
            s.name == nameOrPath || s.path == nameOrPath || s.path == "Assets/" + nameOrPath + ".unity" || s.path.EndsWith("/" + nameOrPath + ".unity");
        static Engine.SceneInfo Find(string nameOrPath) => Engine.buildList.FirstOrDefault(s => Matches(s, nameOrPath));

        public static void LoadScene(int index) => Engine.RequestLoad(index >= 0 && index < Engine.buildList.Count ? Engine.buildList[index] : null, null);
        public static void LoadScene(string name) => Engine.RequestLoad(Find(name), null);

        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.RequestLoad(index >= 0 && index < Engine.buildList.Count ? Engine.buildList[index] : null, op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.RequestLoad(Find(name), op);
            return op;
        }

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }

    public static class SceneUtility
    {
        public static int GetBuildIndexByScenePath(string path) =>
            Engine.buildList.FindIndex(s => s.path == path || s.path == "Assets/" + path + ".unity" || s.path == "Assets/" + path || s.path == path + ".unity");
    }
}
