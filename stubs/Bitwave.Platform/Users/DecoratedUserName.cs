// Stand-in for the platform layer's display name of a user (the name as the platform reports it).
namespace Bitwave.Platform
{
    public struct DecoratedUserName
    {
        public string OriginalName;

        public DecoratedUserName(string originalName)
        {
            OriginalName = originalName;
        }

        public override string ToString()
        {
            return OriginalName ?? string.Empty;
        }
    }
}
