/*
 * Extends the completion handle with a result. Complete(T) stages the value, and the base Complete
 * calls OnCompleted to publish it before marking completion and running callbacks, so every
 * callback reads the final Result.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A one-shot completion handle carrying a result. Result is default until completion.
    /// </summary>
    public class Async<T> : Async
    {
        private T _result;
        /// <summary>
        /// Holds the value between Complete(T) and OnCompleted; it is reset to default afterwards.
        /// </summary>
        private T _pendingResult;
        private readonly object _resultLock = new object();

        public T Result => _result;

        public static Async<T> MakePrecompleted(T result)
        {
            var async = new Async<T>();
            async.Complete(result);
            return async;
        }

        public void Complete(T result)
        {
            lock (_resultLock)
            {
                // A second Complete(T) is ignored, so the first result wins.
                if (IsCompleted)
                {
                    return;
                }

                _pendingResult = result;
                Complete();
            }
        }

        protected override void OnCompleted()
        {
            _result = _pendingResult;
            _pendingResult = default;
        }

        public void Wait(Action<T> callback)
        {
            if (callback == null)
            {
                return;
            }

            // Reads _result when invoked, which is after OnCompleted has stored it.
            Wait(() => callback(_result));
        }

        public UniTask<T> ToUniTask(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (IsCompleted)
            {
                return UniTask.FromResult(_result);
            }

            var source = new UniTaskCompletionSource<T>();
            CancellationTokenRegistration registration = default;
            if (cancellationToken.CanBeCanceled)
            {
                // If cancellation fires first, the later TrySetResult has no effect on the already
                // cancelled task.
                registration = cancellationToken.Register(() => source.TrySetCanceled());
            }

            Wait(() =>
            {
                registration.Dispose();
                source.TrySetResult(_result);
            });
            return source.Task;
        }
    }
}
