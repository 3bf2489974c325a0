using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// Base of every command's ResponseExecutor. It runs on each peer the response reaches; the
    /// ExecutorInfo says which one.
    /// </summary>
    public abstract class AbstractCommandResponseExecutor<T> : ITypedCommandResponseExecutor where T : ICommandResponse
    {
        public void Execute(ICommandResponse response, ExecutorInfo info)
        {
            if (!(response is T typedResponse))
            {
                throw new ArgumentException($"{GetType().FullName} executes {typeof(T).FullName}, not {response?.GetType().FullName ?? "null"}.");
            }

            Execute(typedResponse, info);
        }

        protected abstract void Execute(T response, ExecutorInfo info);
    }
}
