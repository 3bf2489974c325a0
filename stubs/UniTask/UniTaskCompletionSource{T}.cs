// Stand-in for the UniTask library's UniTaskCompletionSource<T> (Cysharp.Threading.Tasks): a UniTask<T> completed by hand.
using System;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public UniTask<T> Task => new UniTask<T>(_source.Task);

        public bool TrySetResult(T result) => _source.TrySetResult(result);

        public bool TrySetException(Exception exception) => _source.TrySetException(exception);

        public bool TrySetCanceled() => _source.TrySetCanceled();
    }
}
