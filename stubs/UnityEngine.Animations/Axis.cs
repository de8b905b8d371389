// Stand-in for UnityEngine.Animations: only the namespace is named by the game (a using in Item.cs); Axis is its constraint-axis flags enum.
using System;

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis { None = 0 }
}
