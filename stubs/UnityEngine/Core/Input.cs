// Stand-in for UnityEngine.Input: keys, buttons, axes, the mouse and touches are set by the host (or a test)
// by name; a key pressed since the last frame counts as down for that one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only these twelve keys exist, numbered 0 to 11 in order, not with Unity's KeyCode values, so
    /// casts to or from int differ from Unity.
    /// </summary>
    public enum KeyCode
    {
        None, Tab, Space, LeftShift,
        A, D, E, H, P, Q, S, W
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> lastFrame = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> up = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string> buttons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Jump"] = "Space", ["Cancel"] = "Escape", ["Submit"] = "Return", ["Fire1"] = "Mouse0", ["Fire2"] = "Mouse1"
        };

        public static Vector3 mousePosition { get; set; }
        // The fingers on a touch screen: none here unless a test puts them there.
        public static Touch[] touches { get; set; } = new Touch[0];
        public static bool anyKeyDown => down.Count > 0;

        public static void SetKey(string name, bool pressed)
        {
            if (pressed) held.Add(name);
            else held.Remove(name);
        }
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void ResetAll()
        {
            held.Clear();
            lastFrame.Clear();
            down.Clear();
            up.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            down.UnionWith(held.Where(k => !lastFrame.Contains(k)));
            up.UnionWith(lastFrame.Where(k => !held.Contains(k)));
        }

        internal static void EndFrame()
        {
            lastFrame.Clear();
            lastFrame.UnionWith(held);
        }

        static bool In(HashSet<string> set, string name) =>
            set.Contains(name) || (buttons.TryGetValue(name, out var key) && set.Contains(key));

        public static bool GetKey(KeyCode key) => held.Contains(key.ToString());
        public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
        public static bool GetButtonDown(string name) => In(down, name);
        public static bool GetMouseButton(int button) => held.Contains("Mouse" + button);

        /// <summary>
        /// Gives a raw -1, 0 or 1 from W/A/S/D with no smoothing or arrow keys, and 0 for an
        /// unknown axis, where Unity smooths and throws for an axis not set up.
        /// </summary>
        public static float GetAxis(string name)
        {
            if (axes.TryGetValue(name, out var v)) return v;
            if (name == "Horizontal") return (held.Contains("D") ? 1 : 0) - (held.Contains("A") ? 1 : 0);
            if (name == "Vertical") return (held.Contains("W") ? 1 : 0) - (held.Contains("S") ? 1 : 0);
            return 0f;
        }
    }
}
