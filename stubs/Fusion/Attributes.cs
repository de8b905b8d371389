// Stand-in for Photon Fusion [Networked], [Capacity], [Rpc] and RpcInfo: markers only (no weaver); an RPC runs locally when called.
using System;

namespace Fusion
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NetworkedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CapacityAttribute : Attribute
    {
        public int Length { get; }
        public CapacityAttribute(int length) { Length = length; }
    }

    [Flags]
    public enum RpcSources { All = 7 }

    [Flags]
    public enum RpcTargets { All = 7 }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcSources Sources { get; }
        public RpcTargets Targets { get; }
        public RpcAttribute() : this(RpcSources.All, RpcTargets.All) { }
        public RpcAttribute(RpcSources sources, RpcTargets targets) { Sources = sources; Targets = targets; }
    }

    public struct RpcInfo
    {
        PlayerRef source;
        bool hasSource;

        // A default RpcInfo (the caller's `info = default`) comes from the local player, as the call runs locally.
        public PlayerRef Source
        {
            get => hasSource ? source : NetworkRunner.CurrentLocalPlayer;
            set { source = value; hasSource = true; }
        }

        public override string ToString() => $"[RpcInfo: Source={Source}]";
    }
}
