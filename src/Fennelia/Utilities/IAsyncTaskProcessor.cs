using System;
using System.Collections;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Runs coroutines and timed waits on the main loop, one step per frame.
    /// </summary>
    public interface IAsyncTaskProcessor
    {
        /// <summary>Completes once the given time, measured with the given clock, has passed.</summary>
        Async Delay(float seconds, ITime time);

        Async Process(IEnumerator routine, Action onComplete = null);

        /// <summary>Runs the routines one after another.</summary>
        Async Process(IEnumerator[] routines, Action onComplete = null);

        /// <summary>Completes after the given number of frames.</summary>
        Async WaitForNextFrame(int frames);

        /// <summary>Completes on the next main-loop step, from any thread.</summary>
        Async WaitForMainThread();
    }
}
