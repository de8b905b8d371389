// Stand-in for Photon Fusion NetAddress, NetConnectFailedReason and NetDisconnectReason (Fusion.Sockets).
namespace Fusion.Sockets
{
    public struct NetAddress
    {
        public string Host;
        public ushort Port;

        public static NetAddress CreateFromIpPort(string ip, ushort port) => new NetAddress { Host = ip, Port = port };
        public override string ToString() => $"{Host ?? "0.0.0.0"}:{Port}";
    }

    public enum NetConnectFailedReason { Timeout = 1, ServerFull = 2, ServerRefused = 3 }

    public enum NetDisconnectReason { Unknown }
}
