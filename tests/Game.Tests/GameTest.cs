using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts the game as the host does, in a fresh engine with empty PlayerPrefs, against the game-server
    /// stand-in, and begins in the Menu; with server false no server answers and the game stays in the Startup scene.
    /// </summary>
    public abstract class GameTest
    {
        protected GameTest(bool server = true)
        {
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "game-tests-prefs.txt"));
            Environment.SetEnvironmentVariable("UNITY_LOG", "off");
            PlayerPrefs.DeleteAll();
            // The game-server stand-in, started once per process, back at its seed; the account statics as a fresh start has them.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server ? GameServer.Server.Start() : null);
            Environment.SetEnvironmentVariable("GAME_SERVER_ACCOUNT", null);
            GameServer.Server.Reset();
            typeof(AccountInfo).TypeInitializer.Invoke(null, null);
            // Invoking the type initializer again does not rerun it: the id the sync sends and the ban it only ever sets go back by hand.
            AccountInfo.id = AccountInfo.banned = "";
            Scenes.Start();
            // The start syncs the seeded player and opens the Menu, where the player is when a job begins.
            for (int frame = 0; server && frame < 600 && SceneManager.GetActiveScene().name != "Menu"; frame++) Engine.Step();
            if (server) Engine.Step();
        }

        /// <summary>Runs host command lines and returns what they print.</summary>
        protected static string Host(params string[] lines)
        {
            var output = new StringWriter();
            var commands = new Commands(output);
            foreach (var line in lines) commands.Run(line);
            return output.ToString();
        }

        protected static T Add<T>(string fields = "") where T : Component => (T)Commands.Add(typeof(T).Name + " " + fields);
    }
}
