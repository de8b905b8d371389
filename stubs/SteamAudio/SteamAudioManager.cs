// Stand-in for SteamAudio.SteamAudioManager: remembers which transform is the Steam Audio listener.
namespace SteamAudio
{
    public class SteamAudioManager : UnityEngine.MonoBehaviour
    {
        public static UnityEngine.Transform listener { get; private set; }
        public static void NotifyAudioListenerChangedTo(UnityEngine.Transform listenerTransform) => listener = listenerTransform;
    }
}
