// Stand-in for UnityEngine Light and ReflectionProbe: components whose only state here is enabled (and the probe's mode).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Light : Behaviour { }

    public class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
    }
}
