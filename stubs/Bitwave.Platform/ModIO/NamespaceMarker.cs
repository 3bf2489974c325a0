// Stand-in for the mod service's interface namespace. The files import it but call nothing from it; this internal
// marker only makes the namespace exist.
namespace Bitwave.Platform.ModIO.Interface
{
    internal static class NamespaceMarker
    {
    }
}
