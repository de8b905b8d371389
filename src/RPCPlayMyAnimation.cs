/*
 * Plays this object's Animation, and optionally its AudioSource, on every client through a Fusion
 * RPC that any client may call.
 */
using UnityEngine;
using Fusion;

public class RPCPlayMyAnimation : NetworkBehaviour
{
    [SerializeField] private bool playAudioToo;
    private Animation myAnim;
    private AudioSource mySource;

    void Awake()
    {
        myAnim = this.GetComponent<Animation>();

        if (playAudioToo)
        {
            // The AudioSource is looked up only when playAudioToo is set, and RPCPlay only touches
            // it under the same flag.
            mySource = this.GetComponent<AudioSource>();
        }
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    public void RPCPlay(RpcInfo info = default)
    {
        myAnim.Play();

        if(playAudioToo)
        {
            mySource.Play();
        }
    }
}
