// Stand-in for UnityEngine AudioSource, AudioClip, AudioListener and AudioReverbZone: playback state in game time (a clip with a length plays that long at the source's pitch unless looping; without a length it plays until Stop), one-shots recorded, and the global listener volume.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; } = 1;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioReverbZone : Behaviour { }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float delay;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;

        // Clips started by PlayOneShot, newest last: what the host and tests read.
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying => playing && !paused && delay <= 0f;

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            playing = true;
            paused = false;
            delay = 0f;
            time = 0f;
        }

        public void PlayDelayed(float seconds)
        {
            Play();
            delay = seconds;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (isActiveAndEnabled && clip != null) oneShots.Add(clip);
        }

        public void Stop()
        {
            playing = paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        public void UnPause() => paused = false;

        void OnEnable()
        {
            if (playOnAwake && clip != null && !playing) Play();
        }

        void OnDisable() => Stop();

        void Update()
        {
            if (!playing || paused) return;
            if (delay > 0f)
            {
                delay -= Time.deltaTime;
                return;
            }
            time += Time.deltaTime * Mathf.Abs(pitch);
            if (clip == null || clip.length <= 0f) return;
            if (loop) time %= clip.length;
            else if (time >= clip.length) Stop();
        }
    }
}
