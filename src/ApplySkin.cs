/*
 * When a collider tagged Player enters this trigger, an RPC that any peer may send and every peer
 * runs copies this object's mesh material onto that player's renderer.
 */
using Fusion;
using UnityEngine;

public class ApplySkin : NetworkBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
            RPC_LoadSkinFor(other.gameObject.GetComponent<NetworkObject>());
    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    public void RPC_LoadSkinFor(NetworkObject who)
    {
        who.GetComponent<MeshRenderer>().material = GetComponent<MeshRenderer>().material;
    }
}
