using UnityEngine;

/// <summary>
/// Keeps a player's name tag above them without turning with them. In a car it follows the seat
/// the player sits in instead of the player.
/// </summary>
public class FollowButDontRotateLOL : MonoBehaviour
{
    public bool inACar;

    private Transform owner;
    private Transform seat;
    private Vector3 offset;
    private Quaternion rotation;

    void Awake()
    {
        owner = transform.parent;
        offset = owner ? transform.position - owner.position : Vector3.zero;
        rotation = transform.rotation;
    }

    public void IGotInACar(Transform where, bool inCar)
    {
        inACar = inCar;
        if (inCar)
        {
            seat = where;
        }
        else
        {
            owner = where;
        }
    }

    void LateUpdate()
    {
        Transform target = inACar && seat ? seat : owner;
        if (target)
        {
            transform.position = target.position + offset;
        }
        transform.rotation = rotation;
    }
}
