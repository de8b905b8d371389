// Stand-in for the UltimateTouchpad store asset: enabled touchpads register under touchpadName; the static axis
// getters read the named pad's horizontalAxis/verticalAxis (0 when none is enabled).
using System.Collections.Generic;
using UnityEngine;

public class UltimateTouchpad : MonoBehaviour
{
    static readonly Dictionary<string, UltimateTouchpad> pads = new Dictionary<string, UltimateTouchpad>();

    public string touchpadName;
    public float horizontalAxis, verticalAxis;

    void OnEnable() { if (!string.IsNullOrEmpty(touchpadName)) pads[touchpadName] = this; }
    void OnDisable() { if (touchpadName != null && pads.TryGetValue(touchpadName, out var pad) && pad == this) pads.Remove(touchpadName); }

    public static float GetHorizontalAxis(string touchpadName) => pads.TryGetValue(touchpadName, out var pad) ? pad.horizontalAxis : 0f;
    public static float GetVerticalAxis(string touchpadName) => pads.TryGetValue(touchpadName, out var pad) ? pad.verticalAxis : 0f;
}
