// Stand-in for UnityEngine.Playables: only the namespace is named by the game (a using in Item.cs); PlayState is its play-state enum.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0 }
}
