// Stand-in for UnityEngine Rigidbody: body state (velocity, kinematic); Sleep stops the body. Bodies are not simulated here.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;

        public void Sleep()
        {
            velocity = angularVelocity = Vector3.zero;
        }

        public void WakeUp() { }
    }
}
