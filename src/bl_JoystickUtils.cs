/*
 * Turns a touch or mouse position into a position that fits the canvas render mode.
 */
using UnityEngine;

public static class bl_JoystickUtils
{
    /// <summary>
    /// Get correct pointer position taking into account Canvas.rendermode and RectTransform camera.
    /// </summary>
    public static Vector3 TouchPosition(this Canvas _Canvas, int touchID)
    {
        // Stays zero for any render mode not handled below, such as WorldSpace.
        Vector3 Position = Vector3.zero;
        Vector3 Pointer = Input.mousePosition;
        // Falls back to the mouse position when no touch has this id; if several matched, the last
        // one would win.
        foreach (Touch touch in Input.touches)
            if (touch.fingerId == touchID)
                Pointer = touch.position;

        if (_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            Position = Pointer;
        }
        else if (_Canvas.renderMode == RenderMode.ScreenSpaceCamera)
        {
            Vector2 localPoint = Vector2.zero;
            Vector3 InputPosition = Pointer;

            // Converts the screen point to a point local to the canvas rect through its camera,
            // and TransformPoint then makes it a world position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_Canvas.transform as RectTransform, InputPosition,
                _Canvas.worldCamera, out localPoint);

            Position = _Canvas.transform.TransformPoint(localPoint);
        }
        return Position;
    }
}
