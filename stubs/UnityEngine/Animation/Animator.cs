// Stand-in for UnityEngine Animator: keeps bool/float/int/trigger parameters and a current state per layer; Play and a small transition table change states, advance normalizedTime in game time and call the StateMachineBehaviours attached to the states (OnStateEnter/Update/Exit); a parameter prints as its value and a layer as its current state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string name) =>
            stateName != null && (name == stateName || name.EndsWith("." + stateName));
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        enum Kind { Bool, Float, Int, Trigger }

        [Serializable]
        class Param { public Kind kind; public float value; public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture); }

        [Serializable]
        class StateDef { public string name; public float length = 1f; public bool loop; public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>(); }

        [Serializable]
        class Transition { public string from, to, parameter; public object equals; public float exitTime = -1f; }

        [Serializable]
        class Layer { public string current, pending, defaultState; public float time, pendingTime; public override string ToString() => current; }

        Dictionary<string, Param> parameters = new Dictionary<string, Param>();
        Dictionary<(int, string), StateDef> states = new Dictionary<(int, string), StateDef>();
        List<(int layer, Transition t)> transitions = new List<(int, Transition)>();
        Dictionary<int, Layer> layers = new Dictionary<int, Layer>();

        public float speed = 1f;
        /// <summary>
        /// Only stored; no root motion moves the object here.
        /// </summary>
        public bool applyRootMotion;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        // ---- parameters ----

        void Set(string name, Kind kind, float value)
        {
            // An unknown parameter is created here, and a known one takes the new kind. Unity logs
            // a warning and changes nothing.
            if (!parameters.TryGetValue(name, out var p)) parameters[name] = p = new Param { kind = kind };
            p.kind = kind;
            p.value = value;
        }
        float Get(string name) => parameters.TryGetValue(name, out var p) ? p.value : 0f;

        public void SetBool(string name, bool value) => Set(name, Kind.Bool, value ? 1f : 0f);
        public bool GetBool(string name) => Get(name) != 0f;
        public void SetFloat(string name, float value) => Set(name, Kind.Float, value);
        public float GetFloat(string name) => Get(name);
        public void SetInteger(string name, int value) => Set(name, Kind.Int, value);
        public int GetInteger(string name) => (int)Get(name);
        public void SetTrigger(string name) => Set(name, Kind.Trigger, 1f);
        public void ResetTrigger(string name) => Set(name, Kind.Trigger, 0f);

        // ---- the state machine the host/tests describe (the controller asset is not loaded here) ----

        Layer L(int layer)
        {
            if (!layers.TryGetValue(layer, out var l)) layers[layer] = l = new Layer();
            return l;
        }

        StateDef State(int layer, string name)
        {
            if (!states.TryGetValue((layer, name), out var s)) states[(layer, name)] = s = new StateDef { name = name };
            L(layer).defaultState ??= name;
            return s;
        }

        // Declares a state; the first state of a layer is its entry state.
        public void AddState(string name, float length = 1f, bool loop = false, int layer = 0)
        {
            var s = State(layer, name);
            s.length = length > 0f ? length : 1f;
            s.loop = loop;
        }

        public void AddStateBehaviour(string state, StateMachineBehaviour behaviour, int layer = 0)
        {
            State(layer, state).behaviours.Add(behaviour);
            Engine.FindMethod(behaviour.GetType(), "Awake", 0)?.Invoke(behaviour, null);
        }

        // from null = any state. parameter with equals null = a trigger (consumed when taken); a bool/int
        // must equal `equals`, a float must exceed it. exitTime >= 0 also waits for that normalizedTime.
        public void AddTransition(string from, string to, string parameter = null, object equals = null, float exitTime = -1f, int layer = 0)
        {
            if (from != null) State(layer, from);
            State(layer, to);
            transitions.Add((layer, new Transition { from = from, to = to, parameter = parameter, equals = equals, exitTime = exitTime }));
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // A layer of -1 always means layer 0 here, while Unity searches every layer for the
            // state. An unknown state is created by State rather than refused with a warning as in
            // Unity.
            var l = L(layer < 0 ? 0 : layer);
            State(layer < 0 ? 0 : layer, stateName);
            // Without a time, playing the state that already plays changes nothing (as in Unity).
            if (float.IsNegativeInfinity(normalizedTime) && l.current == stateName && l.pending == null) return;
            l.pending = stateName;
            l.pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var l) || l.current == null) return new AnimatorStateInfo { speed = speed };
            return Info(layerIndex, l.current, l.time);
        }

        AnimatorStateInfo Info(int layer, string name, float time)
        {
            var s = State(layer, name);
            return new AnimatorStateInfo
            {
                stateName = name,
                fullPathHash = StringToHash((layer == 0 ? "Base Layer" : "Layer " + layer) + "." + name),
                shortNameHash = StringToHash(name),
                normalizedTime = time,
                length = s.length,
                speed = speed,
                loop = s.loop,
            };
        }

        bool Ready(Transition t, Layer l)
        {
            if (t.from != null && t.from != l.current) return false;
            if (t.from == null && t.to == l.current) return false;
            if (t.exitTime >= 0f && l.time < t.exitTime) return false;
            if (t.parameter == null) return t.exitTime >= 0f;
            if (!parameters.TryGetValue(t.parameter, out var p)) return false;
            if (t.equals == null) return p.kind == Kind.Trigger && p.value != 0f;
            if (t.equals is bool b) return (p.value != 0f) == b;
            if (t.equals is float f) return p.value > f;
            return p.value == Convert.ToSingle(t.equals);
        }

        void Update()
        {
            foreach (var layer in layers.Keys.OrderBy(k => k).ToList())
            {
                var l = layers[layer];
                string next = l.pending;
                l.pending = null;
                if (next == null && l.current == null) next = l.defaultState;
                if (next == null)
                {
                    var t = transitions.Where(x => x.layer == layer).Select(x => x.t).FirstOrDefault(x => Ready(x, l));
                    if (t != null)
                    {
                        next = t.to;
                        if (t.parameter != null && t.equals == null) ResetTrigger(t.parameter);
                    }
                }
                if (next != null)
                {
                    Enter(layer, l, next);
                    continue;
                }
                if (l.current == null) continue;
                var s = State(layer, l.current);
                l.time += Time.deltaTime * speed / s.length;
                foreach (var b in s.behaviours.ToList())
                {
                    if (!enabled) return;
                    b.OnStateUpdate(this, Info(layer, l.current, l.time), layer);
                }
            }
        }

        void Enter(int layer, Layer l, string next)
        {
            if (l.current != null)
                foreach (var b in State(layer, l.current).behaviours.ToList())
                    b.OnStateExit(this, Info(layer, l.current, l.time), layer);
            l.current = next;
            l.time = l.pendingTime;
            l.pendingTime = 0f;
            foreach (var b in State(layer, next).behaviours.ToList())
                b.OnStateEnter(this, Info(layer, next, l.time), layer);
        }
    }
}
