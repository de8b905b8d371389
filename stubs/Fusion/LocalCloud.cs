// Stand-in for Photon Fusion's cloud (LocalCloud): the in-process list of sessions that runners create and join; tests and the host can fill it and set failures.
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion.Photon.Realtime;
using Fusion.Sockets;

namespace Fusion
{
    public static class LocalCloud
    {
        public static readonly List<SessionInfo> Sessions = new List<SessionInfo>();

        // Photon's region codes; another FixedRegion gives ShutdownReason.InvalidRegion. An empty one means the best region.
        public static readonly List<string> Regions = new List<string>
            { "asia", "au", "cae", "cn", "eu", "hk", "in", "jp", "kr", "sa", "tr", "uae", "us", "usw", "ussc", "za" };
        public static string BestRegion = "eu";

        // Seconds GetPlayerRtt reports.
        public static double RoundTripTime = 0.05;

        // The next StartGame/JoinSessionLobby fails with this reason (used once).
        public static ShutdownReason? FailNextStart;

        // The next connection to an existing session fails: OnConnectFailed is raised and StartGame fails for that reason (used once).
        public static NetConnectFailedReason? FailNextConnect;

        // Custom authentication: null accepts everyone; otherwise a false answer fails the start with CustomAuthenticationFailed.
        public static Func<AuthenticationValues, bool> Authenticate;

        // Sessions created with no custom lobby go to the default lobby of their game mode.
        public static string DefaultLobby(GameMode mode) => mode == GameMode.Shared ? "Shared" : "ClientServer";

        public static SessionInfo Find(string name, string region) =>
            Sessions.FirstOrDefault(s => s.Name == name && s.Region == region);

        public static List<SessionInfo> List(string lobby, string region) =>
            Sessions.Where(s => s.IsVisible && s.Lobby == lobby && s.Region == region).Select(s => s.Snapshot()).ToList();

        // A session other peers already play in (its seats taken), as the lobby lists it.
        public static SessionInfo Open(string name, string lobby, string region, int players, int maxPlayers = 10)
        {
            var session = new SessionInfo { Name = name, Lobby = lobby, Region = region, PlayerCount = players, MaxPlayers = maxPlayers };
            session.nextPlayerId = players + 1;
            session.masterClient = PlayerRef.FromIndex(1);
            Sessions.Add(session);
            return session;
        }

        public static void Reset()
        {
            Sessions.Clear();
            FailNextStart = null;
            FailNextConnect = null;
            Authenticate = null;
            RoundTripTime = 0.05;
            BestRegion = "eu";
        }
    }
}
