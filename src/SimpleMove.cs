/*
 * Moves its object every frame along one local axis chosen in the inspector, at speed units per
 * second. Start turns the enum into a unit vector once. SetSpeed changes the rate at runtime, and
 * a negative speed reverses the direction.
 */
using UnityEngine;

public class SimpleMove : MonoBehaviour
{
    [SerializeField] private Dir direction;
    [SerializeField] private float speed;

    private Vector3 dir;

    private enum Dir
    {
        x, y, z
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
        transform.Translate(dir * speed * Time.deltaTime);
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }
}
