// Stand-in for UnityEngine ParticleSystem: Play/Stop state; a non-looping system stops by itself once its duration and particle lifetime have passed in game time.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f, startLifetime = 5f, time;
        bool loop = true, playOnAwake = true, playing;

        public bool isStopped => !playing;

        void OnEnable()
        {
            if (playOnAwake && !playing) Play();
        }

        public void Play()
        {
            if (!playing) time = 0f;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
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
