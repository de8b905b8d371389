/*
 * Relays animator trigger and bool changes to all peers through Fusion RPCs, so each client's
 * Animator receives the same parameter calls.
 */
using Fusion;
using UnityEngine;

public class AnimationSyncer : NetworkBehaviour
{
    /* Animator variables */
    public Animator animator;
    
    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    public void RPC_SetTrigger(string name, RpcInfo info = default)
    {
        animator.SetTrigger(name);
    }
    
    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    public void RPC_SetBool(string name, bool value, RpcInfo info = default)
    {
        // Skips the write when the bool already holds the requested value.
        if (animator.GetBool(name) == value) return;
        
        animator.SetBool(name, value);
    }
}
