// Stand-in for the UniTask library's unobserved-error reporting: failures of forgotten tasks go to the engine log.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskErrorLog
    {
        public static void Observe(Task task)
        {
            if (task.IsFaulted)
            {
                Exception exception = task.Exception?.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception;
                Report(exception);
            }
        }

        public static void Report(Exception exception)
        {
            if (exception == null || exception is OperationCanceledException)
            {
                return;
            }

            Debug.LogException(exception);
        }
    }
}
