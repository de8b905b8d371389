// Stand-in for the engine's player loop: keeps the live objects and scenes, calls the scripts'
// messages by name (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy),
// resumes coroutines and Invoke calls in virtual, frame-stepped time, destroys at the end of the frame,
// loads scenes through the builders the host registers, and waits for real only while a web request
// is in flight.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal class SceneInfo
        {
            public int handle, buildIndex;
            public string name, path;
            public Action builder;
            public bool isLoaded;
        }

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double at, repeat;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly Queue<Action> posted = new Queue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<string, Dictionary<Type, MethodInfo>> messages = new Dictionary<string, Dictionary<Type, MethodInfo>>();
        internal static readonly List<SceneInfo> buildList = new List<SceneInfo>();
        internal static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        static (SceneInfo scene, AsyncOperation op)? pendingLoad;
        static int nextSceneHandle = 1, inFlight;
        static bool inFrame;

        public const int DontDestroyScene = -1, PrefabScene = -2;
        internal static int ActiveSceneHandle;
        internal static int Building;

        public static event Action OnFrame;
        /// <summary>
        /// Every Step advances game time by this fixed amount, whereas Unity's frame time follows
        /// the real time each frame took.
        /// </summary>
        public static float FrameTime { get; set; } = 1f / 60f;
        public static int RequestTimeoutSeconds { get; set; } = 30;

        static Engine() => Reset();

        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            lock (posted) posted.Clear();
            scenes.Clear();
            pendingLoad = null;
            inFrame = false;
            Building = 0;
            OnFrame = null;
            Time.Reset(FrameTime);
            Input.ResetAll();
            scenes[DontDestroyScene] = new SceneInfo { handle = DontDestroyScene, name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            scenes[PrefabScene] = new SceneInfo { handle = PrefabScene, name = "Prefabs", buildIndex = -1 };
            ActiveSceneHandle = nextSceneHandle++;
            scenes[ActiveSceneHandle] = new SceneInfo { handle = ActiveSceneHandle, name = "", path = "", buildIndex = -1, isLoaded = true };
        }

        public static void AddScene(string name, string path, Action builder)
        {
            buildList.RemoveAll(s => s.name == name);
            buildList.Add(new SceneInfo { name = name, path = path, buildIndex = buildList.Count, builder = builder });
        }

        public static void ClearBuildList() => buildList.Clear();

        /// <summary>Runs a builder the way a scene file is loaded: objects are awoken once all of them exist.</summary>
        public static void Build(Action builder)
        {
            Building++;
            try { builder(); }
            finally { Building--; }
            foreach (var go in LiveObjects().Where(g => g.transform.parent == null)) Activate(go);
        }

        /// <summary>Keeps a root object as a prefab asset: outside every scene, never awoken, cloned by Instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.sceneHandle = PrefabScene;
            return go;
        }

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> LiveObjects() =>
            objects.Where(g => !g.destroyed && (scenes.TryGetValue(g.scene.handle, out var s) && s.isLoaded)).ToList();

        internal static IEnumerable<T> FindAll<T>(bool includeInactive)
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T self) yield return self;
                foreach (var c in go.components.ToList())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethod);
            return methods[key] = m;
        }

        internal static object Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(c, args.Length == 0 ? null : args);
                if (result is IEnumerator routine && c is MonoBehaviour mb && (name == "Start" || name.StartsWith("OnTrigger") || name.StartsWith("OnCollision")))
                    StartCoroutine(mb, routine, name);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>
        /// Each live component gets the one-argument method if its type has one, else the
        /// parameterless one. Nothing is logged when neither exists, unlike Unity's default
        /// RequireReceiver option, which reports a missing receiver as an error.
        /// </summary>
        public static void SendMessage(GameObject go, string method, object arg)
        {
            foreach (var c in go.components.ToList())
            {
                if (c.destroyed) continue;
                if (FindMethod(c.GetType(), method, 1) != null) Call(c, method, arg);
                else Call(c, method);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (Building > 0 || !c.go.activeInHierarchy) return;
            Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c.IsEnabled && !c.enabledState && !c.destroyed && c.go.activeInHierarchy)
            {
                c.enabledState = true;
                Call(c, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (Building > 0 || !go.activeInHierarchy) return;
            foreach (var g in go.SelfAndDescendants(false).ToList())
                foreach (var c in g.components.ToList()) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Activate(go);
            else if (wasActive && !now) Deactivate(go);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(true).ToList())
                foreach (var c in g.components.ToList())
                {
                    if (c.enabledState)
                    {
                        c.enabledState = false;
                        Call(c, "OnDisable");
                    }
                    if (c is MonoBehaviour mb) StopCoroutines(x => x.owner == mb);
                }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Building > 0 || b.go == null || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.enabledState)
            {
                b.enabledState = false;
                Call(b, "OnDisable");
            }
        }

        // ---- the frame ----

        public static void Step()
        {
            var previousContext = SynchronizationContext.Current;
            // The loop context is current only while a frame runs, and the previous context is put
            // back afterwards. Unity keeps its own synchronization context installed on the main
            // thread the whole time.
            SynchronizationContext.SetSynchronizationContext(LoopContext.Instance);
            inFrame = true;
            try
            {
                // Blocks this thread in real time, for up to RequestTimeoutSeconds, until every
                // BeginRequest has had its EndRequest. Unity never holds a frame back for web
                // requests.
                WaitForRequests();
                Time.Advance(FrameTime);
                Input.BeginFrame();
                RunPosted();
                // Components added during this frame start next frame, so one list serves Start and the updates.
                var running = Running();
                foreach (var c in running)
                    if (!c.started && !c.destroyed)
                    {
                        c.started = true;
                        Call(c, "Start");
                    }
                // FixedUpdate runs exactly once per Step, just before Update, whereas Unity runs
                // it on its own fixed timestep, so zero, one or several times in a frame.
                CallAll("FixedUpdate", running);
                OnFrame?.Invoke();
                CallAll("Update", running);
                ResumeCoroutines(false);
                RunInvokes();
                CallAll("LateUpdate", Running());
                ResumeCoroutines(true);
                RunDestroys();
                if (pendingLoad is var (scene, op))
                {
                    pendingLoad = null;
                    LoadNow(scene, op);
                }
                Input.EndFrame();
            }
            finally
            {
                inFrame = false;
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        static List<Component> Running()
        {
            var running = new List<Component>();
            foreach (var g in objects)
                if (!g.destroyed && scenes.TryGetValue(g.scene.handle, out var s) && s.isLoaded && g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c.awoken && c.IsEnabled && !c.destroyed) running.Add(c);
            return running;
        }

        static void CallAll(string name, List<Component> running)
        {
            if (!messages.TryGetValue(name, out var byType)) messages[name] = byType = new Dictionary<Type, MethodInfo>();
            foreach (var c in running)
                if ((byType.TryGetValue(c.GetType(), out var m) ? m : byType[c.GetType()] = FindMethod(c.GetType(), name, 0)) != null && c.started && !c.destroyed && c.IsEnabled && c.go.activeInHierarchy)
                    Call(c, name);
        }

        // ---- web requests and the loop thread ----

        public static void BeginRequest() => Interlocked.Increment(ref inFlight);
        public static void EndRequest() => Interlocked.Decrement(ref inFlight);
        public static bool RequestsInFlight => Volatile.Read(ref inFlight) > 0;

        static void WaitForRequests()
        {
            var until = DateTime.UtcNow.AddSeconds(RequestTimeoutSeconds);
            while (RequestsInFlight && DateTime.UtcNow < until) Thread.Sleep(1);
        }

        public static void Post(Action action)
        {
            lock (posted) posted.Enqueue(action);
        }

        static void RunPosted()
        {
            while (true)
            {
                Action a;
                lock (posted)
                {
                    if (posted.Count == 0) return;
                    a = posted.Dequeue();
                }
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        class LoopContext : SynchronizationContext
        {
            public static readonly LoopContext Instance = new LoopContext();
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            /// <summary>
            /// Runs the callback at once on whichever thread calls it. Unity's context, when called
            /// off the main thread, queues the callback and waits until the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { owner = owner, methodName = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.timeAsDouble + w.seconds - 1e-6;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(which).ToList()) Finish(c);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                bool ready = c.waitingOn switch
                {
                    WaitForEndOfFrame _ => endOfFrame,
                    _ when endOfFrame => false,
                    WaitForSeconds _ => Time.timeAsDouble >= c.resumeAt,
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (!ready) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) Finish(c);
                else Advance(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            invokes.Add(new Invocation { owner = owner, method = method, at = Time.timeAsDouble + time - 1e-6, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var i in invokes.ToList())
            {
                if (i.owner == null) { invokes.Remove(i); continue; }
                if (Time.timeAsDouble < i.at || !i.owner.gameObject.activeInHierarchy) continue;
                if (i.repeat > 0) i.at += i.repeat;
                else invokes.Remove(i);
                Call(i.owner, i.method);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, double at) => destroys.Add((obj, at));

        static void RunDestroys()
        {
            foreach (var d in destroys.ToList())
                if (Time.timeAsDouble >= d.at - 1e-6)
                {
                    destroys.Remove(d);
                    DestroyNow(d.obj);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            // A Transform passed here is skipped silently, whereas Unity logs an error instead of
            // destroying a Transform and points to destroying its GameObject.
            if (obj is GameObject go)
            {
                var all = go.SelfAndDescendants(true).ToList();
                foreach (var g in all)
                    foreach (var c in g.components.ToList()) DestroyComponent(c, false);
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c && !(c is Transform)) DestroyComponent(c, true);
            else if (!(obj is Component)) obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool detach)
        {
            if (c.destroyed) return;
            if (c.enabledState)
            {
                c.enabledState = false;
                Call(c, "OnDisable");
            }
            if (c.awoken) Call(c, "OnDestroy");
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(x => x.owner == mb);
                CancelInvoke(mb, null);
            }
            c.destroyed = true;
            if (detach) c.go.components.Remove(c);
        }

        // ---- scenes ----

        internal static void RequestLoad(SceneInfo scene, AsyncOperation op)
        {
            if (scene == null) throw new ArgumentException("Scene is not in the build list");
            // Inside a Step the load waits until the end of that same Step, after the destroys;
            // outside a Step it happens during this call. Unity's LoadScene never completes during
            // the call, only on a later frame.
            if (inFrame) pendingLoad = (scene, op);
            else LoadNow(scene, op);
        }

        static void LoadNow(SceneInfo template, AsyncOperation op)
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && g.scene.handle > 0).ToList())
                DestroyNow(go);
            foreach (var old in scenes.Values.Where(s => s.handle > 0).ToList()) scenes.Remove(old.handle);
            var scene = new SceneInfo { handle = nextSceneHandle++, name = template.name, path = template.path, buildIndex = template.buildIndex, builder = template.builder, isLoaded = true };
            scenes[scene.handle] = scene;
            ActiveSceneHandle = scene.handle;
            Build(() => template.builder?.Invoke());
            SceneManager.RaiseLoaded(new Scene(scene.handle));
            op?.Finish();
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            Building++;
            GameObject root;
            try
            {
                root = CloneTree(sourceGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Value is Component c && !(c is Transform)) Remap(c, map, new HashSet<object>());
                root.name = sourceGo.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally { Building--; }
            Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = source.tag;
            go.layer = source.layer;
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyFrom(source.transform);
            if (source.transform is RectTransform srt && go.transform is RectTransform rt)
            {
                rt.sizeDelta = srt.sizeDelta;
                rt.anchorMin = srt.anchorMin;
                rt.anchorMax = srt.anchorMax;
                rt.pivot = srt.pivot;
            }
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)c.CloneShallow();
                copy.awoken = copy.started = copy.enabledState = false;
                go.AttachClone(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void Remap(object target, Dictionary<Object, Object> map, HashSet<object> seen)
        {
            if (!seen.Add(target)) return;
            for (var t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !typeof(IEnumerable).IsAssignableFrom(f.FieldType)) continue;
                    var value = f.GetValue(target);
                    var mapped = MapValue(value, map, seen);
                    if (!ReferenceEquals(mapped, value)) f.SetValue(target, mapped);
                }
        }

        static object MapValue(object value, Dictionary<Object, Object> map, HashSet<object> seen)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return value;
                case Delegate _: return value;
                case Array array:
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), map, seen), i);
                        return copy;
                    }
                case IList list when value.GetType().IsGenericType:
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list) copy.Add(MapValue(item, map, seen));
                        return copy;
                    }
                // Generic dictionaries, like generic lists, are rebuilt with the same keys and
                // remapped values. Unity's serializer does not serialize dictionaries, so an
                // instantiated copy there does not carry their entries over.
                case IDictionary dict when value.GetType().IsGenericType:
                    {
                        var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                        foreach (DictionaryEntry e in dict) copy[e.Key] = MapValue(e.Value, map, seen);
                        return copy;
                    }
            }
            var type = value.GetType();
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && (type.Namespace == null || !type.Namespace.StartsWith("System")))
            {
                var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                Remap(copy, map, seen);
                return copy;
            }
            return value;
        }
    }
}
