// Stand-in for Mono.Android's Org.Xmlpull.V1 (Android is the host and is not on this machine): the
// namespace is only named in a using line of the project's code; nothing of it is called.
namespace Org.Xmlpull.V1
{
    internal static class NamespaceMarker
    {
    }
}
