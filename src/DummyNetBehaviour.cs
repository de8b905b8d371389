/*
 * When the player that holds state authority over this object leaves, the shared runner attaches
 * the object and despawns it.
 */
using Fusion;

public class DummyNetBehaviour : NetworkBehaviour, IPlayerLeft
{
    public void PlayerLeft(PlayerRef player)
    {
        if (player == Object.StateAuthority)
        {
            CommonVars.netRunner.Attach(GetComponent<NetworkObject>());
            CommonVars.netRunner.Despawn(GetComponent<NetworkObject>());
        }
    }
}
