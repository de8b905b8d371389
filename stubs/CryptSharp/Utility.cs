// Stand-in for the CryptSharp.Utility namespace: Moderation.cs imports it and calls nothing in it.
namespace CryptSharp.Utility
{
    internal static class NamespaceMarker { }
}
