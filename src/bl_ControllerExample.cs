/*
 * Moves this object every frame from joystick input, scaled by frame time and Speed.
 */
using UnityEngine;

public class bl_ControllerExample : MonoBehaviour
{
    [SerializeField] bl_Joystick Joystick;
    [SerializeField] float Speed = 5f;

    private void Update()
    {
        float vertical = Joystick.Vertical;
        // Horizontal maps to x and Vertical to z; for example, full forward at Speed 5 and
        // deltaTime 0.02 gives a 0.1 unit step along z.
        Vector3 movement = new Vector3(Joystick.Horizontal, 0, vertical) * Time.deltaTime * Speed;
        transform.Translate(movement);
    }
}
