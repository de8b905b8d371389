// Stand-in for UnityEngine Physics: Raycast/Linecast against enabled colliders as axis-aligned boxes with layer masks (a line touching one only at its end misses it), and trigger enter/stay/exit messages between overlapping colliders each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(start, end - start, (end - start).magnitude - 1e-4f, layerMask, queryTriggerInteraction, out _);

        static IEnumerable<Collider> Live() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        /// <summary>
        /// Unlike Unity, which tests each collider's real shape, every enabled collider is tested
        /// here as its world bounds box, so a ray can hit the empty corners around a sphere or
        /// capsule.
        /// </summary>
        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            var dir = direction.normalized;
            bool hitTriggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            float best = maxDistance;
            bool found = false;
            foreach (var c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                if (!RayBox(origin, dir, c.bounds, out float t, out Vector3 n) || t > best) continue;
                best = t;
                found = true;
                hit = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
            }
            return found;
        }

        // Slab test; a ray starting inside a box does not hit it (as in Unity).
        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            for (int a = 0; a < 3; a++)
            {
                if (Mathf.Abs(d[a]) < 1e-8f)
                {
                    if (o[a] < min[a] || o[a] > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - o[a]) / d[a], t2 = (max[a] - o[a]) / d[a];
                float side = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); side = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = Vector3.zero;
                    normal[a] = side;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;
            t = tMin;
            return true;
        }

        // ---- triggers ----

        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Trigger pairs are stepped once per frame through Engine.OnFrame, not once per fixed
        /// physics step as in Unity.
        /// </summary>
        internal static void HookFrame()
        {
            Engine.OnFrame -= StepTriggers;
            Engine.OnFrame += StepTriggers;
        }

        static bool SameBody(Collider a, Collider b)
        {
            if (a.gameObject == b.gameObject) return true;
            var ra = a.attachedRigidbody;
            return ra != null && ra == b.attachedRigidbody;
        }

        static void StepTriggers()
        {
            var all = Live().ToList();
            var box = all.Select(c => c.bounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Unlike Unity, no Rigidbody is needed on either collider: any trigger whose
                    // bounds box overlaps another collider's box gets messages.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!box[i].Intersects(box[j]) || SameBody(a, b)) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            var before = contacts;
            contacts = now;
            foreach (var pair in now) Send(before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", pair.Item1, pair.Item2);
            // Unity sends no exit when a collider is destroyed, disabled or deactivated.
            foreach (var pair in before)
                if (!now.Contains(pair) && Alive(pair.Item1) && Alive(pair.Item2)) Send("OnTriggerExit", pair.Item1, pair.Item2);
        }

        static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Send(string message, Collider a, Collider b)
        {
            SendTo(message, a, b);
            SendTo(message, b, a);
        }

        static void SendTo(string message, Collider self, Collider other)
        {
            if (!Alive(self) || other == null) return;
            Engine.SendMessage(self.gameObject, message, other);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.SendMessage(body.gameObject, message, other);
        }
    }
}
