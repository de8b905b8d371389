using UnityEngine;

public static class bl_JoystickUtils
{
    /// <summary>
    /// Get correct pointer position taking into account Canvas.rendermode and RectTransform camera.
    /// </summary>
    public static Vector3 TouchPosition(this Canvas _Canvas, int touchID)
    {
        Vector3 Position = Vector3.zero;

        if (_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            Position = Input.mousePosition;
        }
        else if (_Canvas.renderMode == RenderMode.ScreenSpaceCamera)
        {
            Vector2 localPoint = Vector2.zero;
            Vector3 InputPosition = Input.mousePosition;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_Canvas.transform as RectTransform, InputPosition,
                _Canvas.worldCamera, out localPoint);

            Position = _Canvas.transform.TransformPoint(localPoint);
        }
        return Position;
    }
}
