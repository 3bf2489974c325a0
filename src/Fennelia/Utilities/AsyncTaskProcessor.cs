/*
 * Runs coroutine-style work from a tickable service. Process pushes enumerators onto a per-routine
 * stack and steps them once immediately. Each Tick then advances every live routine until it
 * yields something other than a nested enumerator or a finished Async. Tick first completes
 * handles queued by WaitForMainThread, then steps routines, then counts down frame and timed
 * waits, so a routine paused on a wait that completes in this tick resumes on the next one. Every
 * operation returns an Async that completes when its work ends.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zenject;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Steps coroutines, frame waits and timed delays once per tick.
    /// </summary>
    public class AsyncTaskProcessor : IAsyncTaskProcessor, ITickable
    {
        private class Routine
        {
            /// <summary>
            /// The top of the stack is the innermost enumerator now running; a yielded enumerator
            /// is pushed, and popped when it ends.
            /// </summary>
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public readonly Async Handle = new Async();
            /// <summary>
            /// The incomplete handle the routine last yielded; while it is set and not complete,
            /// Step leaves the routine where it is.
            /// </summary>
            public Async WaitingFor;
        }

        private class TimedWait
        {
            public float Remaining;
            /// <summary>
            /// Clock for Remaining; when null, Unity's frame delta is used.
            /// </summary>
            public ITime Time;
            /// <summary>
            /// -1 marks a timed wait that counts down Remaining; zero or more is a frame count.
            /// </summary>
            public int FramesLeft;
            public readonly Async Handle = new Async();
        }

        private readonly List<Routine> _routines = new List<Routine>();
        private readonly List<TimedWait> _waits = new List<TimedWait>();
        /// <summary>
        /// Concurrent so other threads may enqueue; the handles complete on whichever thread calls
        /// Tick.
        /// </summary>
        private readonly ConcurrentQueue<Async> _mainThreadQueue = new ConcurrentQueue<Async>();

        public Async Delay(float seconds, ITime time)
        {
            var wait = new TimedWait { Remaining = seconds, Time = time, FramesLeft = -1 };
            // A zero or negative delay completes before returning and never enters the wait list.
            if (seconds <= 0f)
            {
                wait.Handle.Complete();
                return wait.Handle;
            }

            _waits.Add(wait);
            return wait.Handle;
        }

        public Async Process(IEnumerator routine, Action onComplete = null)
        {
            return Process(new[] { routine }, onComplete);
        }

        public Async Process(IEnumerator[] routines, Action onComplete = null)
        {
            var routine = new Routine();
            // Pushed in reverse so the first routine runs first.
            for (int i = routines.Length - 1; i >= 0; i--)
            {
                if (routines[i] != null)
                {
                    routine.Stack.Push(routines[i]);
                }
            }

            // Registered before the first step, so when every routine finishes at once, or all are
            // null, onComplete runs inside Step and the handle is complete before Process returns.
            if (onComplete != null)
            {
                routine.Handle.Wait(onComplete);
            }

            // The first step runs at once, as a started coroutine does.
            if (Step(routine))
            {
                _routines.Add(routine);
            }

            return routine.Handle;
        }

        public Async WaitForNextFrame(int frames)
        {
            // At least one frame: frames 3 counts down 2, 1, 0 and completes on the third Tick
            // after this call.
            var wait = new TimedWait { FramesLeft = Math.Max(1, frames) };
            _waits.Add(wait);
            return wait.Handle;
        }

        public Async WaitForMainThread()
        {
            var handle = new Async();
            _mainThreadQueue.Enqueue(handle);
            return handle;
        }

        public void Tick()
        {
            while (_mainThreadQueue.TryDequeue(out var handle))
            {
                handle.Complete();
            }

            // Routines added while stepping start on the next tick; they already ran one step.
            var routines = _routines.ToArray();
            foreach (var routine in routines)
            {
                if (!Step(routine))
                {
                    _routines.Remove(routine);
                }
            }

            var waits = _waits.ToArray();
            foreach (var wait in waits)
            {
                bool done;
                if (wait.FramesLeft >= 0)
                {
                    wait.FramesLeft--;
                    done = wait.FramesLeft <= 0;
                }
                else
                {
                    // Example: Delay(0.5) with 0.2 seconds per tick leaves 0.3, 0.1, then -0.1,
                    // completing on the third Tick.
                    wait.Remaining -= wait.Time != null ? wait.Time.DeltaTime : UnityEngine.Time.deltaTime;
                    done = wait.Remaining <= 0f;
                }

                if (done)
                {
                    _waits.Remove(wait);
                    wait.Handle.Complete();
                }
            }
        }

        /// <summary>Advances the routine to its next wait; returns false once it has finished.</summary>
        private bool Step(Routine routine)
        {
            if (routine.WaitingFor != null)
            {
                if (!routine.WaitingFor.IsCompleted)
                {
                    return true;
                }

                routine.WaitingFor = null;
            }

            while (routine.Stack.Count > 0)
            {
                var current = routine.Stack.Peek();
                bool moved;
                try
                {
                    // An exception is logged and treated as the end of that enumerator, so the
                    // enclosing one resumes.
                    moved = current.MoveNext();
                }
                catch (Exception exception)
                {
                    UnityEngine.Debug.LogError(exception);
                    moved = false;
                }

                if (!moved)
                {
                    routine.Stack.Pop();
                    continue;
                }

                switch (current.Current)
                {
                    case IEnumerator nested:
                        routine.Stack.Push(nested);
                        continue;
                    // An unfinished handle pauses the routine here; an already finished handle, in
                    // the case below, continues in the same step without waiting a frame.
                    case Async async when !async.IsCompleted:
                        routine.WaitingFor = async;
                        return true;
                    case Async _:
                        continue;
                    // Null, numbers and any other yielded value pause until the next Tick.
                    default:
                        return true;
                }
            }

            routine.Handle.Complete();
            return false;
        }
    }
}
