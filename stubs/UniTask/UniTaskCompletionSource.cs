// Stand-in for the UniTask library's UniTaskCompletionSource (Cysharp.Threading.Tasks): a UniTask completed by hand.
using System;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Code awaiting the task resumes inline on the thread that completes it.</summary>
    public class UniTaskCompletionSource
    {
        private readonly TaskCompletionSource<bool> _source = new TaskCompletionSource<bool>();

        public UniTask Task => new UniTask(_source.Task);

        public bool TrySetResult() => _source.TrySetResult(true);

        public bool TrySetException(Exception exception) => _source.TrySetException(exception);

        public bool TrySetCanceled() => _source.TrySetCanceled();
    }
}
