// Stand-in for Photon Fusion NetworkObject: the component that gives a spawned object its id, runner and input/state authority.
using System.Collections.Generic;
using UnityEngine;

namespace Fusion
{
    public class NetworkObject : MonoBehaviour
    {
        internal readonly List<SimulationBehaviour> behaviours = new List<SimulationBehaviour>();
        internal readonly List<NetworkObject> nested = new List<NetworkObject>();

        public NetworkRunner Runner { get; internal set; }
        public NetworkId Id { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; }
        public PlayerRef StateAuthority { get; internal set; }
        public bool IsValid { get; internal set; }

        public bool HasInputAuthority => IsLocal(InputAuthority);
        public bool HasStateAuthority => IsLocal(StateAuthority);

        bool IsLocal(PlayerRef player) => Runner != null && Runner.IsRunning && player.IsRealPlayer && player == Runner.LocalPlayer;

        // Shared mode only: authority is granted at once (one local peer, nobody to ask).
        public void RequestStateAuthority()
        {
            if (Runner != null && Runner.GameMode == GameMode.Shared && Runner.IsRunning) StateAuthority = Runner.LocalPlayer;
        }

        public void ReleaseStateAuthority()
        {
            if (Runner != null && Runner.GameMode == GameMode.Shared && Runner.IsRunning) StateAuthority = PlayerRef.None;
        }

        public void AssignInputAuthority(PlayerRef player) => InputAuthority = player;

        public override string ToString() => $"{name} {Id}";
    }
}
