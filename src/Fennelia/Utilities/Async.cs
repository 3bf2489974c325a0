using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A one-shot completion handle. Callbacks registered with Wait or Then run once, when
    /// Complete is called, or at once if the handle is already complete.
    /// </summary>
    public class Async
    {
        private readonly object _lock = new object();
        private List<Action> _callbacks;
        private volatile bool _isCompleted;

        public bool IsCompleted => _isCompleted;

        public static Async MakePrecompleted()
        {
            var async = new Async();
            async.Complete();
            return async;
        }

        public static Async<T> MakePrecompleted<T>(T result)
        {
            return Async<T>.MakePrecompleted(result);
        }

        /// <summary>Completes when the given task finishes; a failure is logged and still completes the handle.</summary>
        public static Async FromUniTask(UniTask task)
        {
            var async = new Async();
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                FinishFromAwaiter(async, awaiter);
                return async;
            }

            awaiter.OnCompleted(() => FinishFromAwaiter(async, awaiter));
            return async;
        }

        public static Async FromUniTask(Func<UniTask> taskFactory)
        {
            return FromUniTask(taskFactory());
        }

        public static Async<T> FromUniTask<T>(UniTask<T> task)
        {
            var async = new Async<T>();
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                FinishFromAwaiter(async, awaiter);
                return async;
            }

            awaiter.OnCompleted(() => FinishFromAwaiter(async, awaiter));
            return async;
        }

        /// <summary>
        /// Loads the referenced asset and completes with a shared handle to it, or with null when
        /// it cannot be loaded (logged as an error unless a missing asset is allowed).
        /// </summary>
        public static Async<IRefCountedAsset<T>> LoadAssetReference<T>(AssetReference reference, bool allowMissing)
        {
            var async = new Async<IRefCountedAsset<T>>();
            if (reference == null || !reference.RuntimeKeyIsValid())
            {
                if (!allowMissing)
                {
                    UnityEngine.Debug.LogError($"Cannot load asset of type {typeof(T).Name}: the reference is empty");
                }

                async.Complete(null);
                return async;
            }

            var handle = reference.LoadAssetAsync<T>();
            handle.Completed += completed =>
            {
                if (completed.Result == null)
                {
                    if (!allowMissing)
                    {
                        UnityEngine.Debug.LogError($"Cannot load asset {reference} of type {typeof(T).Name}: {completed.OperationException?.Message}");
                    }

                    async.Complete(null);
                    return;
                }

                async.Complete(new RefCountedAsset<T>(completed.Result, reference.ReleaseAsset));
            };
            return async;
        }

        private static void FinishFromAwaiter(Async async, UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogError(exception);
            }

            async.Complete();
        }

        private static void FinishFromAwaiter<T>(Async<T> async, UniTask<T>.Awaiter awaiter)
        {
            T result = default;
            try
            {
                result = awaiter.GetResult();
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogError(exception);
            }

            async.Complete(result);
        }

        public void Complete()
        {
            List<Action> callbacks;
            lock (_lock)
            {
                if (_isCompleted)
                {
                    return;
                }

                OnCompleted();
                _isCompleted = true;
                callbacks = _callbacks;
                _callbacks = null;
            }

            if (callbacks == null)
            {
                return;
            }

            // Callbacks registered while these run are invoked at once by Wait.
            for (int i = 0; i < callbacks.Count; i++)
            {
                callbacks[i]();
            }
        }

        /// <summary>Hook for derived handles that must store their result before callbacks run.</summary>
        protected virtual void OnCompleted()
        {
        }

        public void Wait(Action callback)
        {
            if (callback == null)
            {
                return;
            }

            lock (_lock)
            {
                if (!_isCompleted)
                {
                    if (_callbacks == null)
                    {
                        _callbacks = new List<Action>();
                    }

                    _callbacks.Add(callback);
                    return;
                }
            }

            callback();
        }

        /// <summary>Runs the callback after completion and returns a handle that completes once it has run.</summary>
        public Async Then(Action callback)
        {
            var next = new Async();
            Wait(() =>
            {
                callback?.Invoke();
                next.Complete();
            });
            return next;
        }
    }
}
