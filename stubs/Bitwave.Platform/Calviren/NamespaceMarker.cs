// Stand-in for the platform layer's older namespace name, which two files still import. Nothing is called from it;
// this internal marker only makes the namespace exist.
namespace Calviren.Platform
{
    internal static class NamespaceMarker
    {
    }
}
