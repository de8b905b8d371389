// The build list and the scene builders. Scene files are not written: each builder creates only the
// objects the scripts look up or bind, with blank placeholders for art.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        public static readonly string[] Levels =
        {
            "Level -0", "Level 1", "Level 2", "The Hub", "Level 19", "Level 3", "Level 4", "Level 6", "Level 12",
            "Level 202", "Level 69", "Level Fun =)"
        };

        public static void Register()
        {
            Engine.ClearBuildList();
            Engine.AddScene("Startup", "Assets/Scenes/Startup.unity", Startup);
            Engine.AddScene("Menu", "Assets/Scenes/Menu.unity", Camera);
            Engine.AddScene("Level 0", "Assets/Scenes/Levels/Level 0.unity", Camera);
            Engine.AddScene("The Manila Room", "Assets/Scenes/Levels/The Manila Room.unity", Camera);
            foreach (var level in Levels) Engine.AddScene(level, "Assets/Scenes/Levels/" + level + ".unity", Camera);
        }

        /// <summary>Starts the game as the player does: a fresh engine, the build list, scene 0, a first frame.</summary>
        public static void Start()
        {
            Engine.Reset();
            Register();
            SceneManager.LoadScene(0);
            Engine.Step();
        }

        static void Camera()
        {
            new GameObject("Main Camera") { tag = "MainCamera" };
        }

        static void Startup()
        {
            Camera();
        }
    }
}
