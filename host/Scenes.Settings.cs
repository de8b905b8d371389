// The Menu's settings, messages, quick chat, shop previews and mirror; the intro scene.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void MenuSettings(Transform canvas)
        {
        }

        static void Headquarters()
        {
            Camera();
        }
    }
}
