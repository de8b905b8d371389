using UnityEngine;

/// <summary>
/// Keeps an icon or name tag facing the camera the player is looking through. The player sets
/// theCamera when it spawns and when it gets in or out of a car.
/// </summary>
public class LookAtMe : MonoBehaviour
{
    public Transform theCamera;

    void LateUpdate()
    {
        if (theCamera)
        {
            transform.rotation = theCamera.rotation;
        }
    }
}
