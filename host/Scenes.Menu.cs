// The Menu scene: each part holds the objects one group of the menu's scripts looks up or binds.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void Menu()
        {
            Camera();
            var canvas = Interface("Menu Canvas");
            MenuAccount(canvas);
            MenuSessions(canvas);
            MenuSettings(canvas);
        }
    }
}
