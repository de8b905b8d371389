// Stand-in for the bl_Joystick store asset: the on-screen stick's axes, set by whoever drives the input.
using UnityEngine;

public class bl_Joystick : MonoBehaviour
{
    public float Horizontal { get; set; }
    public float Vertical { get; set; }
}
