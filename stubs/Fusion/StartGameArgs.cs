// Stand-in for Photon Fusion StartGameArgs and StartGameResult: what StartGame/JoinSessionLobby take and give back.
using Fusion.Photon.Realtime;

namespace Fusion
{
    public struct StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public string CustomLobbyName;
        public INetworkSceneManager SceneManager;
        public SceneRef? Scene;
        public int? PlayerCount;
        public bool? EnableClientSessionCreation;
        public AppSettings CustomPhotonAppSettings;
        public AuthenticationValues AuthValues;
    }

    public class StartGameResult
    {
        public bool Ok => ShutdownReason == ShutdownReason.Ok;
        public ShutdownReason ShutdownReason { get; }
        public string ErrorMessage { get; }

        public StartGameResult(ShutdownReason reason, string errorMessage = null)
        {
            ShutdownReason = reason;
            ErrorMessage = errorMessage ?? (reason == ShutdownReason.Ok ? null : reason.ToString());
        }

        public override string ToString() => Ok ? "[StartGameResult: Ok]" : $"[StartGameResult: {ShutdownReason}]";
    }
}
