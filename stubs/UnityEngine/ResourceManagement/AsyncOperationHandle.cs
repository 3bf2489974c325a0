// Stand-in for the game engine's addressable-asset API: handle of an asset load. Loads finish at once.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations {
    /// <summary>
    /// The status is stored but not exposed, unlike Unity's handle, which offers Status and IsDone.
    /// </summary>
    public enum AsyncOperationStatus {
        Succeeded = 1,
        Failed = 2
    }

    public struct AsyncOperationHandle<TObject> {
        private readonly TObject _result;
        private readonly AsyncOperationStatus _status;
        private readonly Exception _exception;

        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception) {
            _result = result;
            _status = status;
            _exception = exception;
        }

        public TObject Result => _result;

        public Exception OperationException => _exception;

        public event Action<AsyncOperationHandle<TObject>> Completed {
            add => value?.Invoke(this);
            remove { }
        }
    }
}
