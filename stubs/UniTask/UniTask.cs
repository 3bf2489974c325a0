// Stand-in for the UniTask library's UniTask (Cysharp.Threading.Tasks): an awaitable over System.Threading.Tasks.Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        // Length of one frame while waiting or polling: the stand-in has no player loop to hook
        // into, so a frame is a timer tick of one frame at 60 frames a second, and the code after
        // the await resumes on a pool thread (or the caller's synchronization context, if any).
        internal static readonly TimeSpan FrameTime = TimeSpan.FromMilliseconds(16);

        private readonly Task _task;

        public UniTask(Task task)
        {
            _task = task;
        }

        public static UniTask CompletedTask => default;

        internal Task AsTaskInternal() => _task ?? Task.CompletedTask;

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

        public static UniTask NextFrame(CancellationToken cancellationToken = default)
        {
            return new UniTask(Task.Delay(FrameTime, cancellationToken));
        }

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

            return new UniTask(PollWhile(predicate, cancellationToken));
        }

        private static async Task PollWhile(Func<bool> predicate, CancellationToken cancellationToken)
        {
            while (predicate())
            {
                await Task.Delay(FrameTime, cancellationToken);
            }
        }

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (duration <= 0f)
            {
                return CompletedTask;
            }

            return new UniTask(Task.Delay(TimeSpan.FromSeconds(duration), cancellationToken));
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
