// Stand-in for the UniTask library's player-loop waits: a wait checked once a frame from the engine loop's per-frame callbacks.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Checks its condition in each EngineLoop.Tick and completes there, so the code after the await
    /// resumes on the thread that ticks the engine loop.
    /// </summary>
    internal sealed class FrameWait
    {
        // Fallback frame length, only for processes in which nothing has called EngineLoop.Tick yet (plain unit code).
        private static readonly TimeSpan FallbackFrameTime = TimeSpan.FromMilliseconds(16);

        private readonly TaskCompletionSource<bool> _source = new TaskCompletionSource<bool>();
        private readonly Func<bool> _isDone;
        private readonly Func<bool> _isDoneWithoutLoop;
        private readonly CancellationToken _cancellationToken;
        private Timer _fallbackTimer;
        private int _fallbackChecking;

        private FrameWait(Func<bool> isDone, Func<bool> isDoneWithoutLoop, CancellationToken cancellationToken)
        {
            _isDone = isDone;
            _isDoneWithoutLoop = isDoneWithoutLoop;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// A task that completes at the first frame in which isDone is true (or the token is cancelled);
        /// before the engine loop has ever ticked, a timer checks isDoneWithoutLoop every fallback frame instead.
        /// </summary>
        public static Task Start(Func<bool> isDone, Func<bool> isDoneWithoutLoop, CancellationToken cancellationToken)
        {
            var wait = new FrameWait(isDone, isDoneWithoutLoop, cancellationToken);
            EngineLoop.RunNextFrame(wait.OnFrame);
            if (!EngineLoop.HasTicked)
            {
                wait._fallbackTimer = new Timer(_ => wait.OnFallbackTimer(), null, FallbackFrameTime, FallbackFrameTime);
            }

            return wait._source.Task;
        }

        private void OnFrame()
        {
            StopFallbackTimer();
            if (_source.Task.IsCompleted)
            {
                return;
            }

            if (_cancellationToken.IsCancellationRequested)
            {
                _source.TrySetCanceled(_cancellationToken);
            }
            else
            {
                bool done;
                try
                {
                    done = _isDone();
                }
                catch (Exception exception)
                {
                    _source.TrySetException(exception);
                    return;
                }

                if (done)
                {
                    _source.TrySetResult(true);
                }
                else
                {
                    EngineLoop.RunNextFrame(OnFrame);
                }
            }
        }

        private void OnFallbackTimer()
        {
            if (EngineLoop.HasTicked || _source.Task.IsCompleted)
            {
                StopFallbackTimer();
                return;
            }

            // A slow check must not overlap the next timer tick.
            if (Interlocked.Exchange(ref _fallbackChecking, 1) == 1)
            {
                return;
            }

            try
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    StopFallbackTimer();
                    _source.TrySetCanceled(_cancellationToken);
                }
                else if (_isDoneWithoutLoop())
                {
                    StopFallbackTimer();
                    _source.TrySetResult(true);
                }
            }
            catch (Exception exception)
            {
                StopFallbackTimer();
                _source.TrySetException(exception);
            }
            finally
            {
                Volatile.Write(ref _fallbackChecking, 0);
            }
        }

        private void StopFallbackTimer()
        {
            Interlocked.Exchange(ref _fallbackTimer, null)?.Dispose();
        }
    }
}
