// Stand-in for the UniTask library's UniTaskCancellationExtensions (Cysharp.Threading.Tasks): tokens tied to an engine object's lifetime.
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        /// <summary>A token cancelled when the GameObject is destroyed; already cancelled if it is gone.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null)
            {
                return new CancellationToken(true);
            }

            AsyncDestroyTrigger trigger = gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            }

            return trigger.CancellationToken;
        }
    }
}
