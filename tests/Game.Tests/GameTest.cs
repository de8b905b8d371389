using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts the game as the host does, in a fresh engine with empty PlayerPrefs.</summary>
    public abstract class GameTest
    {
        protected GameTest()
        {
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "game-tests-prefs.txt"));
            Environment.SetEnvironmentVariable("UNITY_LOG", "off");
            PlayerPrefs.DeleteAll();
            Scenes.Start();
        }

        protected static T Add<T>(string fields = "") where T : Component => (T)Commands.Add(typeof(T).Name + " " + fields);
    }
}
