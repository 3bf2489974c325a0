// Stand-in for the platform layer's signed-in user that also has a native platform account.
namespace Bitwave.Platform
{
    public interface INativeLocalUser : IPlatformUser
    {
        NativeUserID NetworkID { get; }

        NativeID NativeID { get; }
    }
}
