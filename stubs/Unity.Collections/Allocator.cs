// Stand-in for the game engine's Unity.Collections Allocator: the lifetime label of a native buffer (managed memory here).
namespace Unity.Collections
{
    public enum Allocator
    {
        TempJob,
        Persistent
    }
}
