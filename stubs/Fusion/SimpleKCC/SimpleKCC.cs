// Stand-in for Photon Fusion SimpleKCC (Fusion.Addons.SimpleKCC): a kinematic character mover — Move integrates velocity, gravity and jumps over the runner's DeltaTime, grounded on a flat floor at y = 0.
using UnityEngine;

namespace Fusion.Addons.SimpleKCC
{
    public enum EKCCShape { None, Capsule }

    public class SimpleKCC : NetworkBehaviour
    {
        const float FloorHeight = 0f;

        float gravity = -9.81f;
        float pitch, yaw;
        float verticalSpeed;
        Vector3 lastPosition;
        bool lookInitialized;

        public EKCCShape Shape { get; private set; } = EKCCShape.Capsule;
        public Vector3 RealVelocity { get; private set; }
        public bool IsGrounded => Mathf.Abs(transform.position.y - FloorHeight) <= 0.001f && verticalSpeed <= 0f;
        public Vector2 LookRotation { get { InitLook(); return new Vector2(pitch, yaw); } }

        public override void Spawned()
        {
            lastPosition = transform.position;
            InitLook();
        }

        void InitLook()
        {
            if (lookInitialized) return;
            lookInitialized = true;
            yaw = transform.rotation.eulerAngles.y;
        }

        public void SetGravity(float gravity) => this.gravity = gravity;

        /// <summary>
        /// Radius and height are ignored in this stub; SimpleKCC itself resizes its capsule
        /// collider with them.
        /// </summary>
        public void SetShape(EKCCShape shape, float radius = 0f, float height = 0f) => Shape = shape;

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
            lastPosition = position;
            verticalSpeed = 0f;
            RealVelocity = Vector3.zero;
        }

        public void SetLookRotation(float pitch, float yaw)
        {
            lookInitialized = true;
            this.pitch = Mathf.Clamp(pitch, -90f, 90f);
            this.yaw = Normalize(yaw);
            transform.rotation = Quaternion.Euler(0f, this.yaw, 0f);
        }

        public void SetLookRotation(Quaternion rotation)
        {
            var euler = rotation.eulerAngles;
            SetLookRotation(euler.x > 180f ? euler.x - 360f : euler.x, euler.y);
        }

        public void AddLookRotation(float pitchDelta, float yawDelta)
        {
            InitLook();
            SetLookRotation(pitch + pitchDelta, yaw + yawDelta);
        }

        public Vector2 GetLookRotation(bool pitch = true, bool yaw = true)
        {
            var look = LookRotation;
            return new Vector2(pitch ? look.x : 0f, yaw ? look.y : 0f);
        }

        // One step of movement: horizontal velocity as given, a jump when grounded, gravity otherwise; the floor stops the fall.
        public void Move(Vector3 kinematicVelocity = default, float jumpImpulse = 0f)
        {
            float dt = Runner != null ? Runner.DeltaTime : Time.deltaTime;
            var start = transform.position;
            if (IsGrounded && jumpImpulse > 0f)
                verticalSpeed = jumpImpulse;
            else if (!IsGrounded || verticalSpeed > 0f)
            {
                verticalSpeed += gravity * dt;
            }
            var next = start + new Vector3(kinematicVelocity.x, 0f, kinematicVelocity.z) * dt + Vector3.up * (verticalSpeed * dt);
            // Only the plane y = 0 stops a fall here, unlike SimpleKCC, which collides with the
            // scene's colliders.
            if (start.y >= FloorHeight && next.y <= FloorHeight && verticalSpeed <= 0f)
            {
                next.y = FloorHeight;
                verticalSpeed = 0f;
            }
            transform.position = next;
            RealVelocity = dt > 0f ? (next - lastPosition) / dt : Vector3.zero;
            lastPosition = next;
        }

        static float Normalize(float angle)
        {
            angle %= 360f;
            return angle < 0f ? angle + 360f : angle;
        }
    }
}
