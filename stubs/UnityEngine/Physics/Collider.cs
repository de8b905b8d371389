// Stand-in for UnityEngine Collider, BoxCollider, SphereCollider and CapsuleCollider: enabled, isTrigger and the world axis-aligned box the physics stand-in tests against.
namespace UnityEngine
{
    /// <summary>
    /// Gives each collider a world axis-aligned box by passing the eight corners of its local box
    /// (center, size) through the transform and enclosing them, so a rotated collider gets a box
    /// that contains it; enabling a collider calls Physics.HookFrame.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal override bool IsEnabled => enabled;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => WorldBounds.Of(transform, Vector3.zero, Vector3.zero);

        void OnEnable() => Physics.HookFrame();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => WorldBounds.Of(transform, center, size);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * radius);
                size[direction] = Mathf.Max(height, 2f * radius);
                return WorldBounds.Of(transform, center, size);
            }
        }
    }

    // World AABB of a local box (center, size) under a transform's position, rotation and scale.
    internal static class WorldBounds
    {
        internal static Bounds Of(Transform t, Vector3 center, Vector3 size)
        {
            var half = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                b.Encapsulate(t.TransformPoint(corner));
            }
            return b;
        }
    }
}
