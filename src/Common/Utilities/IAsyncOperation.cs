using System;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>A long operation shown with a progress screen: started, reporting progress, then stopped.</summary>
    public interface IAsyncOperation
    {
        Action<OnProgressPayload> OnProgress { get; set; }

        void Start();

        void Stop();
    }
}
