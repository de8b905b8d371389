// The start: registers the build list, loads the Startup scene, runs frames and reads one command a
// line from stdin (see README.md), the way a player clicks buttons and presses keys.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The game-server stand-in answers the game's web requests, unless GAME_SERVER_URL names another server.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")))
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServer.Server.Start());
            Scenes.Start();
            var commands = new Commands(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                commands.Run(line);
            }
            return 0;
        }
    }
}
