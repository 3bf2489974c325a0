// Stand-in for the platform layer's exception for failed platform operations (file access and the like).
using System;

namespace Bitwave.Platform
{
    public class PlatformErrorException : Exception
    {
        public PlatformErrorException(PlatformError error) : base(error.ToString())
        {
            Error = error;
        }

        public PlatformError Error { get; }
    }
}
