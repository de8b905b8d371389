// The level scenes' items, doors, entities, vehicles and panels.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void LevelGameplay(string name)
        {
        }
    }
}
