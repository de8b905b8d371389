// Stand-in for UnityEngine AudioSource, AudioClip, AudioListener and AudioReverbZone: playback state in game time (a clip with a length plays that long at the source's pitch unless looping; without a length it plays until Stop) and the global listener volume.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioReverbZone : Behaviour { }

    public class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;

        public bool isPlaying => playing;

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            playing = true;
            time = 0f;
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null && !playing) Play();
        }

        void OnDisable() => Stop();

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime * Mathf.Abs(pitch);
            if (clip == null || clip.length <= 0f) return;
            if (loop) time %= clip.length;
            else if (time >= clip.length) Stop();
        }
    }
}
