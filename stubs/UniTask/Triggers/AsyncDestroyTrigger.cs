// Stand-in for the UniTask library's AsyncDestroyTrigger (Cysharp.Threading.Tasks.Triggers): a component that cancels a token when its object is destroyed.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Triggers
{
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private CancellationTokenSource _cancellationTokenSource;

        public CancellationToken CancellationToken
        {
            get
            {
                if (_cancellationTokenSource == null)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                }

                return _cancellationTokenSource.Token;
            }
        }

        private void OnDestroy()
        {
            _cancellationTokenSource?.Cancel();
        }
    }
}
