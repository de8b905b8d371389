// Stand-in for the bl_Joystick store asset: the on-screen stick's axes from the pointer held on it (pressed within its
// radius of its centre), its offset from the centre through its canvas's bl_JoystickUtils.TouchPosition, clamped to the
// radius; a stick with no canvas above it lies on a screen-space overlay canvas of its own.
using UnityEngine;

public class bl_Joystick : MonoBehaviour
{
    const float Radius = 100f;
    bool held, wasDown;

    public float Horizontal { get; private set; }
    public float Vertical { get; private set; }

    void Update()
    {
        var canvas = GetComponentInParent<Canvas>() ?? gameObject.AddComponent<Canvas>();
        var offset = canvas.TouchPosition(0) - transform.position;
        offset.z = 0;
        bool down = Input.GetMouseButton(0);
        if (down && !wasDown) held = offset.magnitude <= Radius;
        held &= wasDown = down;
        offset = held ? offset / Mathf.Max(offset.magnitude, Radius) : Vector3.zero;
        Horizontal = offset.x;
        Vertical = offset.y;
    }
}
