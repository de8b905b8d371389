// Stand-in for UnityEngine legacy Animation and AnimationClip: Play/Stop by clip name; a playing clip stays playing for its length in game time (looping clips until Stop).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public float frameRate = 60f;
        public WrapMode wrapMode = WrapMode.Default;
        public bool legacy = true;
    }

    public class Animation : Behaviour
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        AnimationClip playing;
        float time;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;

        public bool isPlaying => playing != null;
        public bool IsPlaying(string name) => playing != null && playing.name == name;
        public int GetClipCount() => clips.Count;

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            clips.Add(clip);
        }

        public AnimationClip GetClip(string name) => clips.FirstOrDefault(c => c.name == name) ?? (clip != null && clip.name == name ? clip : null);

        public bool Play() => Play(clip);
        public bool Play(string animation) => Play(GetClip(animation));

        bool Play(AnimationClip c)
        {
            if (c == null || !isActiveAndEnabled) return false;
            playing = c;
            time = 0f;
            return true;
        }

        public void Stop() => playing = null;
        public void Stop(string name)
        {
            if (IsPlaying(name)) playing = null;
        }

        void OnEnable()
        {
            if (playAutomatically && playing == null) Play();
        }

        void OnDisable() => playing = null;

        void Update()
        {
            if (playing == null) return;
            time += Time.deltaTime;
            var mode = playing.wrapMode != WrapMode.Default ? playing.wrapMode : wrapMode;
            if (mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever && time >= playing.length) playing = null;
        }
    }
}
