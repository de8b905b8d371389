// The Menu's session controls and the level scenes' players, spawner, HUD and cameras.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void MenuSessions(Transform canvas)
        {
        }

        static void Level(string name)
        {
            Camera();
            LevelGameplay(name);
        }
    }
}
