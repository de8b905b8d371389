/*
 * Waits until the parent Player reports spawned, then makes this transform the Steam Audio
 * listener, but only on the client with input authority over that player.
 */
using System.Collections;
using UnityEngine;
using SteamAudio;

public class NotifySteamListener : MonoBehaviour
{
    private IEnumerator Start()
    {
        Player ourPlayer = GetComponentInParent<Player>();
        yield return new WaitUntil(() => ourPlayer.spawned);

        if (ourPlayer.Object.HasInputAuthority)
        {
            SteamAudioManager.NotifyAudioListenerChangedTo(transform);
        }
    }
}
