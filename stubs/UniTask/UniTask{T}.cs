// Stand-in for the UniTask library's UniTask<T> (Cysharp.Threading.Tasks): an awaitable result over Task<T>.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;
        private readonly T _result;

        public UniTask(T result)
        {
            _task = null;
            _result = result;
        }

        public UniTask(Task<T> task)
        {
            _task = task;
            _result = default;
        }

        public Awaiter GetAwaiter() => new Awaiter(_task, _result);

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

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task<T> _task;
            private readonly T _result;

            internal Awaiter(Task<T> task, T result)
            {
                _task = task;
                _result = result;
            }

            public bool IsCompleted => _task == null || _task.IsCompleted;

            /// <summary>Returns the result, blocking the caller if the task is still running.</summary>
            public T GetResult()
            {
                return _task == null ? _result : _task.GetAwaiter().GetResult();
            }

            /// <summary>
            /// Continuations go through Task's awaiter, which captures the current
            /// SynchronizationContext and resumes on it, unlike UniTask, whose awaiter does not
            /// capture one.
            /// </summary>
            public void OnCompleted(System.Action continuation)
            {
                if (_task == null)
                {
                    Task.CompletedTask.GetAwaiter().OnCompleted(continuation);
                }
                else
                {
                    _task.GetAwaiter().OnCompleted(continuation);
                }
            }

            public void UnsafeOnCompleted(System.Action continuation)
            {
                if (_task == null)
                {
                    Task.CompletedTask.GetAwaiter().UnsafeOnCompleted(continuation);
                }
                else
                {
                    _task.GetAwaiter().UnsafeOnCompleted(continuation);
                }
            }
        }
    }
}
