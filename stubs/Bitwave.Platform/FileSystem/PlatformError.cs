// Stand-in for the platform layer's error value carried by PlatformErrorException.
namespace Bitwave.Platform
{
    public readonly struct PlatformError
    {
        public PlatformError(FileSystemErrorCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public FileSystemErrorCode Code { get; }

        public string Message { get; }

        public bool Is(FileSystemErrorCode code)
        {
            return Code == code;
        }

        public override string ToString()
        {
            return $"{Code}: {Message}";
        }
    }
}
