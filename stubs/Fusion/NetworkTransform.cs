// Stand-in for Photon Fusion NetworkTransform and NetworkCharacterController: components the game only looks up (no sync needed with one local peer).
namespace Fusion
{
    public class NetworkTransform : NetworkBehaviour { }

    public class NetworkCharacterController : NetworkBehaviour { }
}
