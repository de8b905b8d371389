// Stand-in for Photon Fusion GameMode, SessionLobby and ShutdownReason: the enums the game passes to and reads from the runner.
namespace Fusion
{
    public enum GameMode { Single = 1, Shared, Server, Host, Client, AutoHostOrClient }

    public enum SessionLobby { ClientServer = 0, Shared, Custom }

    public enum ShutdownReason
    {
        Ok,
        Error,
        IncompatibleConfiguration,
        ServerInRoom,
        DisconnectedByPluginLogic,
        GameClosed,
        GameNotFound,
        MaxCcuReached,
        InvalidRegion,
        GameIdAlreadyExists,
        GameIsFull,
        InvalidAuthentication,
        CustomAuthenticationFailed,
        AuthenticationTicketExpired,
        PhotonCloudTimeout,
        AlreadyRunning,
        ConnectionRefused,
        OperationCanceled
    }
}
