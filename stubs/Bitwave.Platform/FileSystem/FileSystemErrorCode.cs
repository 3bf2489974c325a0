// Stand-in for the platform layer's file system error codes.
namespace Bitwave.Platform
{
    public enum FileSystemErrorCode
    {
        DoesNotExist,
        ContentCorrupted,
    }
}
