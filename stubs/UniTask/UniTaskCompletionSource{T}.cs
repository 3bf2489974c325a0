// Stand-in for the UniTask library's UniTaskCompletionSource<T> (Cysharp.Threading.Tasks): a UniTask<T> completed by hand.
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Code awaiting the task resumes inline on the thread that completes it.</summary>
    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(_source.Task);

        public bool TrySetResult(T result) => _source.TrySetResult(result);

        public bool TrySetCanceled() => _source.TrySetCanceled();
    }
}
