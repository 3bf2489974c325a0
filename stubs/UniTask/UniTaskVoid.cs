// Stand-in for the UniTask library's UniTaskVoid (Cysharp.Threading.Tasks): the result of a fire-and-forget async method.
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>Does nothing: the method already runs on its own and logs its own failures.</summary>
        public void Forget()
        {
        }
    }
}
