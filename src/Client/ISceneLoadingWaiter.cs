using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Holds the loading of a scene until the work it waits for is done: each wait has a message
    /// for the loading screen.
    /// </summary>
    public interface ISceneLoadingWaiter
    {
        /// <summary>How many waits are still running.</summary>
        int ActiveAsyncs { get; }

        /// <summary>Adds a wait; the message shows while it runs.</summary>
        void WaitFor(Async async, string message);

        /// <summary>Calls back once no wait is running (at once when none is).</summary>
        void Wait(Action onDone);

        /// <summary>The messages of the waits still running.</summary>
        string[] GetLoadingMessages();
    }
}
