// Stand-in for UnityEngine.Rendering Volume, VolumeProfile, VolumeComponent and parameters: a post-processing volume holding a profile of effect components with their values.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        VolumeProfile instance;

        public VolumeProfile sharedProfile;

        public VolumeProfile profile
        {
            // Unlike Unity, which copies sharedProfile on first read, this returns sharedProfile
            // itself, so edits made through profile change the shared asset.
            get => instance ??= sharedProfile ?? ScriptableObject.CreateInstance<VolumeProfile>();
            set => instance = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public class VolumeParameter<T>
    {
        public bool overrideState;
        public virtual T value { get; set; }

        public VolumeParameter(T value, bool overrideState = false)
        {
            this.value = value;
            this.overrideState = overrideState;
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }
}
