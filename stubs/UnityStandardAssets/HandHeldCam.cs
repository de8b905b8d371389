// Stand-in for UnityStandardAssets.Cameras.HandHeldCam: holds the sway amount the player controller sets.
namespace UnityStandardAssets.Cameras
{
    public class HandHeldCam : UnityEngine.MonoBehaviour
    {
        public float m_BaseSwayAmount = 0.5f;
    }
}
