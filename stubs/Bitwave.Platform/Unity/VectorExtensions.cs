// Stand-in for the platform layer's engine vector helpers. The files only name this class in a using alias and call
// none of its members (the grid helpers they use are the game's own global VectorExtensions), so it is empty.
namespace Bitwave.Platform.Unity
{
    public static class VectorExtensions
    {
    }
}
