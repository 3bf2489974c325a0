// Stand-in for the UniTask library's UniTask (Cysharp.Threading.Tasks): an awaitable over System.Threading.Tasks.Task whose frame and time waits run on the engine loop's frames.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task _task;

        public UniTask(Task task)
        {
            _task = task;
        }

        public static UniTask CompletedTask => default;

        public Awaiter GetAwaiter() => new Awaiter(_task);

        /// <summary>Lets the task run without awaiting it; a failure is logged instead of thrown.</summary>
        public void Forget()
        {
            if (_task == null)
            {
                return;
            }

            if (_task.IsCompleted)
            {
                UniTaskErrorLog.Observe(_task);
                return;
            }

            _task.ContinueWith(t => UniTaskErrorLog.Observe(t), TaskContinuationOptions.ExecuteSynchronously);
        }

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        /// <summary>Resumes at the next frame of the engine loop, on the thread that ticks it.</summary>
        public static UniTask NextFrame(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new UniTask(Task.FromCanceled(cancellationToken));
            }

            int frame = Time.frameCount;
            return new UniTask(FrameWait.Start(() => Time.frameCount > frame, () => true, cancellationToken));
        }

        /// <summary>Checks the predicate once a frame and resumes at the first frame in which it is false.</summary>
        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (!predicate())
            {
                return CompletedTask;
            }

            return new UniTask(FrameWait.Start(() => !predicate(), () => !predicate(), cancellationToken));
        }

        /// <summary>Resumes at the first frame at which the engine's game time (or unscaled time) has moved on by the duration.</summary>
        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (duration <= 0f)
            {
                return CompletedTask;
            }

            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            Stopwatch clock = Stopwatch.StartNew();
            return new UniTask(FrameWait.Start(
                () => (ignoreTimeScale ? Time.unscaledTime : Time.time) - start >= duration,
                () => clock.Elapsed.TotalSeconds >= duration,
                cancellationToken));
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task _task;

            internal Awaiter(Task task)
            {
                _task = task;
            }

            public bool IsCompleted => _task == null || _task.IsCompleted;

            /// <summary>Returns once the task is done, blocking the caller if it is still running.</summary>
            public void GetResult()
            {
                _task?.GetAwaiter().GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                (_task ?? Task.CompletedTask).GetAwaiter().OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                (_task ?? Task.CompletedTask).GetAwaiter().UnsafeOnCompleted(continuation);
            }
        }
    }
}
