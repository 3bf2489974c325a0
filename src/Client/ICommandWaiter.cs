using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Holds back the client's queued command responses while the view shows something.
    /// </summary>
    public interface ICommandWaiter
    {
        /// <summary>True while any wait is running.</summary>
        bool IsWaiting { get; }

        /// <summary>Raised whenever a new wait starts.</summary>
        Action OnBeginWait { get; set; }

        /// <summary>Holds responses back for the given number of seconds.</summary>
        void Wait(float seconds);

        /// <summary>Holds responses back until the async completes.</summary>
        void Wait(Async async, string reason);

        /// <summary>Holds responses back until the async completes or the timeout (seconds) passes.</summary>
        void Wait(Async async, string reason, float timeout);

        /// <summary>Delays the next response of the given type by the number of seconds.</summary>
        void WaitForType(float seconds, Type responseType);
    }
}
