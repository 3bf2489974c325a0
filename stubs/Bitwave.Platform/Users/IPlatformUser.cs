// Stand-in for the platform layer's signed-in user.
namespace Bitwave.Platform
{
    public interface IPlatformUser
    {
        LocalUserID LocalID { get; }

        string Name { get; }
    }
}
