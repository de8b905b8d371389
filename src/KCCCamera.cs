using Fusion.Addons.SimpleKCC;
using UnityEngine;

/// <summary>
/// Points the player's camera along the look rotation that ControllerKCC feeds to SimpleKCC:
/// the KCC turns the body by yaw, and the camera takes pitch and yaw. Player enables it once the
/// intro animation of the camera has ended.
/// </summary>
public class KCCCamera : MonoBehaviour
{
    private SimpleKCC kcc;

    void OnEnable()
    {
        kcc = GetComponentInParent<SimpleKCC>();
    }

    void LateUpdate()
    {
        if (kcc)
        {
            Vector2 look = kcc.GetLookRotation(true, true);
            transform.rotation = Quaternion.Euler(look.x, look.y, 0f);
        }
    }
}
