// The other players: `join <username>` lets another peer into the running session with a seeded account, its Player
// spawned as its own game spawns it; `leave <username>` lets it go; `session <name> <players> [max]` opens a session
// other peers play in, for the lobby list; `fail <reason>` fails the cloud's next start or connection; `rpc <username>
// <Class>.<Method> [args]` is an RPC that peer's game sends to this one.
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Peers
    {
        public static void Join(string username)
        {
            var runner = CommonVars.netRunner;
            if (runner == null || !runner.IsRunning) throw new InvalidOperationException("no running session");
            var account = Account(username);
            var spawner = Object.FindObjectOfType<ObjectSpawner>() ?? throw new InvalidOperationException("no ObjectSpawner in the scene");
            var player = runner.JoinRemotePlayer();
            // Its game picks a start point with no player within 2 units, as ObjectSpawner.SpawnAPlayer does.
            var points = GameObject.FindWithTag("Respawn").transform;
            var free = Enumerable.Range(0, points.childCount).Select(points.GetChild)
                .Where(p => Object.FindObjectsOfType<Player>().All(x => Vector3.Distance(x.transform.position, p.position) >= 2f)).ToList();
            var point = free.Count > 0 ? free[UnityEngine.Random.Range(0, free.Count)] : points.GetChild(0);
            var inventory = account.inventory.Split('&');
            // What its Player.Spawned sets with input authority, from its own account sync.
            runner.SpawnRemote((Player)Serialized.Get(spawner, "_playerPrefab"), point.position, point.rotation, player, new Dictionary<string, object>
            {
                ["username"] = account.username, ["rank"] = account.rank, ["avatar"] = account.avatar, ["pfp"] = account.pfp,
                ["platform"] = 4, ["hp"] = inventory.Length > 5 ? (float)int.Parse(inventory[5]) : 100f
            });
            Engine.Step();
        }

        public static void Leave(string username)
        {
            CommonVars.netRunner.LeaveRemotePlayer(Other(username));
            Engine.Step();
        }

        /// <summary>`rpc Overseer Player.RPC_Kick`: that peer's game sends the RPC, which runs here on our own Player (or the
        /// component of that class on it, else the first in the scene) with that peer as RpcInfo.Source.</summary>
        public static void Rpc(string spec)
        {
            var words = spec.Split(' ', 2);
            var from = Other(words[0]);
            var ours = Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.HasInputAuthority);
            Commands.Call(words[1], type => ours?.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType) ?? Commands.Find(type),
                new RpcInfo { Source = from });
        }

        static PlayerRef Other(string username) =>
            Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.username == username && !p.HasInputAuthority)?.Object.InputAuthority
                ?? throw new ArgumentException("no other player " + username);

        public static void Session(string spec)
        {
            var words = spec.Split(' ');
            bool withMax = words.Length > 2 && int.TryParse(words[^2], out _);
            int players = int.Parse(words[withMax ? ^2 : ^1]);
            int max = withMax ? int.Parse(words[^1]) : 10;
            var name = string.Join(" ", words.Take(words.Length - (withMax ? 2 : 1)));
            var region = string.IsNullOrEmpty(CommonVars.appSettings?.FixedRegion) ? LocalCloud.BestRegion : CommonVars.appSettings.FixedRegion;
            LocalCloud.Open(name, "TheLobby", region, players, max);
        }

        /// <summary>The cloud fails the next start with that ShutdownReason, or the next client connection with that NetConnectFailedReason.</summary>
        public static void Fail(string reason)
        {
            if (Enum.TryParse(reason, out ShutdownReason shutdown)) LocalCloud.FailNextStart = shutdown;
            else LocalCloud.FailNextConnect = Enum.Parse<Fusion.Sockets.NetConnectFailedReason>(reason);
        }

        // The seeded account as that peer's own account sync reads it (NetManager keeps named ranks and shows others in thousands).
        static (string username, string rank, string avatar, int pfp, string inventory) Account(string username) =>
            GameServer.Server.Read(store => store.ByName(username)) is GameServer.Account a
                ? (a.Username, AccountInfo.IsSpecialRank(a.Rank) ? a.Rank : Mathf.Floor(int.Parse(a.Rank) / 1000).ToString(),
                    a.EquippedSkins.FirstOrDefault() ?? "", a.ProfilePicture, a.Inventory)
                : throw new ArgumentException("no account " + username + " on the game server");
    }
}
