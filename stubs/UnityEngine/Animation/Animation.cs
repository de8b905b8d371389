// Stand-in for UnityEngine legacy Animation and AnimationClip: Play/Stop; a playing clip stays playing for its length in game time (looping clips until Stop).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode = WrapMode.Default;
    }

    public class Animation : Behaviour
    {
        AnimationClip playing;
        float time;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;

        public bool isPlaying => playing != null;

        public bool Play() => Play(clip);

        bool Play(AnimationClip c)
        {
            if (c == null || !isActiveAndEnabled) return false;
            playing = c;
            time = 0f;
            return true;
        }

        public void Stop() => playing = null;

        void OnEnable()
        {
            if (playAutomatically && playing == null) Play();
        }

        void OnDisable() => playing = null;

        void Update()
        {
            if (playing == null) return;
            // Only a clock advances here. Unity samples the clip's curves onto the object's
            // properties.
            time += Time.deltaTime;
            var mode = playing.wrapMode != WrapMode.Default ? playing.wrapMode : wrapMode;
            if (mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever && time >= playing.length) playing = null;
        }
    }
}
