using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// Collects the responses and follow-up requests of a request being built. Helpers that take
    /// part in building (battle finalizers, trigger systems) add to it through this interface.
    /// </summary>
    public interface IAbstractCommandResponseBuilder
    {
        /// <summary>
        /// Queues a follow-up request. The server validates it as a server-created request and
        /// processes it after the entries added before it have been executed.
        /// </summary>
        void Add(ICommandRequest request);

        void Add(ICommandResponse response, ResponseProcessType processType);

        /// <param name="clients">Addressed clients (excluded ones for FOR_OTHERS_ONLY); null, or a list holding -1, means all.</param>
        void Add(ICommandResponse response, ResponseProcessType processType, int[] clients);
    }
}
