// Stand-in for Photon Fusion PlayerRef and NetworkId: plain value identities for players and spawned objects.
using System;

namespace Fusion
{
    public struct PlayerRef : IEquatable<PlayerRef>
    {
        readonly int raw;

        PlayerRef(int raw) { this.raw = raw; }

        public static PlayerRef None => default;
        public static PlayerRef FromIndex(int playerId) => new PlayerRef(playerId);

        public bool IsRealPlayer => raw > 0;

        public bool Equals(PlayerRef other) => raw == other.raw;
        public override bool Equals(object obj) => obj is PlayerRef p && p.raw == raw;
        public override int GetHashCode() => raw;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.raw == b.raw;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.raw != b.raw;
        public override string ToString() => raw > 0 ? $"[Player:{raw}]" : "[Player:None]";
    }

    public struct NetworkId : IEquatable<NetworkId>
    {
        public uint Raw;

        public NetworkId(uint raw) { Raw = raw; }

        public bool Equals(NetworkId other) => Raw == other.Raw;
        public override bool Equals(object obj) => obj is NetworkId n && n.Raw == Raw;
        public override int GetHashCode() => (int)Raw;
        public override string ToString() => $"[Id:{Raw}]";
    }
}
