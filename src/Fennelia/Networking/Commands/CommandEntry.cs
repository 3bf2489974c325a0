namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// One item a response builder produced: either a response with its delivery rule, or a
    /// follow-up request that the server processes at that point of the sequence.
    /// </summary>
    public class CommandEntry
    {
        public ICommandRequest Request;
        public ICommandResponse Response;
        public ResponseProcessType ProcessType;

        /// <summary>
        /// The addressed (or, with FOR_OTHERS_ONLY, excluded) clients; null means every client.
        /// </summary>
        public int[] Clients;

        public bool IsRequest => Request != null;

        public static CommandEntry ForRequest(ICommandRequest request)
        {
            return new CommandEntry { Request = request };
        }

        public static CommandEntry ForResponse(ICommandResponse response, ResponseProcessType processType, int[] clients)
        {
            return new CommandEntry { Response = response, ProcessType = processType, Clients = clients };
        }
    }
}
