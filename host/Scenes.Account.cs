// The Menu's account and community screens.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void MenuAccount(Transform canvas)
        {
        }
    }
}
