// Stand-in for the platform layer's shared constants.
using System.Text;

namespace Bitwave.Platform
{
    public static class PlatformConstants
    {
        public static readonly Encoding DEFAULT_ENCODING = new UTF8Encoding(false);
    }
}
