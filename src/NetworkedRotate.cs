/*
 * Spins the object about its local up axis at speed degrees per network-simulated second.
 */
using UnityEngine;
using Fusion;

public class NetworkedRotate : NetworkBehaviour
{
    [SerializeField] float speed;

    public override void FixedUpdateNetwork()
    {
        transform.Rotate(speed * Runner.DeltaTime * Vector3.up);
    }
}
