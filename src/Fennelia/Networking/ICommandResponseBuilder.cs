using System.Collections.Generic;
using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// Untyped view of a response builder, used by the server's command processor.
    /// </summary>
    public interface ICommandResponseBuilder : IAbstractCommandResponseBuilder
    {
        /// <summary>
        /// Runs the builder for one validated request and returns what it added, in order.
        /// </summary>
        List<CommandEntry> BuildResponses(ICommandRequest request, int clientID);
    }
}
