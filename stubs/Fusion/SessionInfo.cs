// Stand-in for Photon Fusion SessionInfo: one session (room) of the in-process LocalCloud, as the lobby lists it.
namespace Fusion
{
    public class SessionInfo
    {
        public string Name { get; set; }
        public string Region { get; set; } = "eu";
        public string Lobby { get; set; }
        public int PlayerCount { get; set; }
        public int MaxPlayers { get; set; } = 10;
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool IsValid { get; internal set; } = true;

        // Next player id handed to a joining peer, and the session's first (master) player.
        internal int nextPlayerId = 1;
        internal PlayerRef masterClient;

        internal SessionInfo Snapshot() => (SessionInfo)MemberwiseClone();

        public override string ToString() =>
            IsValid ? $"[SessionInfo: {Name} {PlayerCount}/{MaxPlayers} region={Region} lobby={Lobby} open={IsOpen} visible={IsVisible}]" : "[SessionInfo: invalid]";
    }
}
