// Stand-in for the UnityEngine.SocialPlatforms namespace: PrivateGame.cs imports it and calls nothing in it.
namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceMarker { }
}
