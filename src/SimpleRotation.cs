/*
 * Spins its object every frame about one axis chosen in the inspector, by speed degrees per
 * second, in world or local space as worldSpace says. Start converts the enum to a unit axis once.
 * SetSpeed changes the rate at runtime, and a negative speed spins the object the other way.
 */
using UnityEngine;

//Rotate Object
public class SimpleRotation : MonoBehaviour
{
    [SerializeField] private Dir direction = Dir.z;
    [SerializeField] private float speed = 100f;
    [SerializeField] private bool worldSpace = false;

    private Vector3 dir;

    private enum Dir
    {
        x,
        y,
        z
    }

    void Start()
    {
        switch (direction)
        {
            case Dir.x:
                dir = Vector3.right;
                break;
            case Dir.y:
                dir = Vector3.up;
                break;
            case Dir.z:
                dir = Vector3.forward;
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(dir * speed * Time.deltaTime, worldSpace ? Space.World : Space.Self);
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }
}
