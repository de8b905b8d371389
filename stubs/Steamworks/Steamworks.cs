// Stand-in for the Steamworks namespace (Steamworks.NET): PlayerCamera.cs imports it and calls nothing in it.
namespace Steamworks
{
    internal static class NamespaceMarker { }
}
