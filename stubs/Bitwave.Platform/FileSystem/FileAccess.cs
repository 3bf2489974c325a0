// Stand-in for the platform layer's file access mode of a storage path.
namespace Bitwave.Platform
{
    public enum FileAccess
    {
        Read,
        ReadWrite,
    }
}
