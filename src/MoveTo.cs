/*
 * Moves this object to one of its inspector-set world positions, chosen by index.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
    [SerializeField] Vector3[] poses;
    public void MoveToPos(int which)
    {
        transform.position = poses[which];
    }
}
