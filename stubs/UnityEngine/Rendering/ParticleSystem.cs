// Stand-in for UnityEngine ParticleSystem: Play/Stop/Pause state; a non-looping system stops by itself once its duration and particle lifetime have passed in game time.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f, startLifetime = 5f, time;
        bool loop = true, playOnAwake = true, playing, paused;

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) => this.s = s;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public float startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
        }

        public MainModule main => new MainModule(this);
        public bool isPlaying => playing;
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused;
        public float totalTime => time;

        void OnEnable()
        {
            if (playOnAwake && !playing) Play();
        }

        public void Play()
        {
            if (!playing && !paused) time = 0f;
            playing = true;
            paused = false;
        }

        public void Pause()
        {
            if (playing) { playing = false; paused = true; }
        }

        public void Stop()
        {
            playing = paused = false;
            time = 0f;
        }

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (!loop && time >= duration + startLifetime) Stop();
        }
    }
}
