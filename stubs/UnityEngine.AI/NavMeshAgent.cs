// Stand-in for UnityEngine.AI NavMeshAgent: walks straight toward its destination at `speed` units a second each frame (no obstacles), stopping at stoppingDistance, its transform baseOffset above the destination's height; remainingDistance, velocity, isStopped and ResetPath.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool hasTarget, stopped;

        public float speed = 3.5f;
        public float stoppingDistance;
        public float baseOffset;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public Vector3 velocity { get; set; }

        public bool isStopped
        {
            get => stopped;
            set
            {
                stopped = value;
                if (value) velocity = Vector3.zero;
            }
        }

        Vector3 Goal => target + Vector3.up * baseOffset;

        public float remainingDistance => hasTarget ? Vector3.Distance(transform.position, Goal) : 0f;

        /// <summary>
        /// Any point is accepted as it is, while Unity's agent returns false when it is not on a
        /// NavMesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            this.target = target;
            hasTarget = true;
            return true;
        }

        public void ResetPath()
        {
            hasTarget = false;
            velocity = Vector3.zero;
        }

        void OnDisable() => ResetPath();

        void Update()
        {
            if (!hasTarget || stopped) return;
            var pos = transform.position;
            var to = Goal - pos;
            float dist = to.magnitude;
            float step = speed * Time.deltaTime;
            if (dist <= stoppingDistance || dist < 1e-4f)
            {
                velocity = Vector3.zero;
                return;
            }
            // Full speed is reached at once and the facing snaps, while Unity's agent speeds up by
            // its acceleration and turns at angularSpeed.
            var move = to / dist * Mathf.Min(step, dist - stoppingDistance);
            velocity = Time.deltaTime > 0f ? move / Time.deltaTime : Vector3.zero;
            if (updatePosition) transform.position = pos + move;
            var flat = new Vector3(to.x, 0f, to.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
