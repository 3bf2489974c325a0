// Stand-in for the platform layer's id of a user on the native platform service.
namespace Bitwave.Platform
{
    public class NativeID : NativeUserID
    {
        public NativeID(string value) : base(value)
        {
        }
    }
}
