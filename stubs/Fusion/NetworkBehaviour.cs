// Stand-in for Photon Fusion SimulationBehaviour/NetworkBehaviour and ISpawned/IDespawned/IPlayerLeft: MonoBehaviours the runner drives (Spawned, FixedUpdateNetwork, Render, Despawned).
using UnityEngine;

namespace Fusion
{
    public interface ISpawned { void Spawned(); }

    public interface IDespawned { void Despawned(NetworkRunner runner, bool hasState); }

    public interface IPlayerLeft { void PlayerLeft(PlayerRef player); }

    public abstract class SimulationBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner { get; internal set; }
        public NetworkObject Object { get; internal set; }

        public virtual void FixedUpdateNetwork() { }
        public virtual void Render() { }
    }

    public abstract class NetworkBehaviour : SimulationBehaviour, ISpawned, IDespawned
    {
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }

        // The input of this tick, when the local player holds input authority over this object.
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            if (Runner != null && Object != null)
                return Runner.TryGetInput(Object.InputAuthority, out input);
            input = default;
            return false;
        }

        public ChangeDetector GetChangeDetector(ChangeDetector.Source source, bool copyInitial = true)
        {
            var detector = new ChangeDetector();
            detector.Init(this, source, copyInitial);
            return detector;
        }
    }
}
