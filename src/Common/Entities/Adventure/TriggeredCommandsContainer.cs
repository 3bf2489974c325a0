/*
 * Collects command requests and responses produced by triggers so they can be applied later in the
 * order they were queued. They are applied either directly through a server command processor or
 * by copying them into a response builder.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TriggeredCommandsContainer
    {
        /// <summary>
        /// Each entry's IsRequest flag tells whether its request fields or its response fields are
        /// the ones in use.
        /// </summary>
        public List<QueuedTriggerCommand> QueuedCommands = new List<QueuedTriggerCommand>();

        /// <summary>
        /// A null clients array is stored and passed on unchanged.
        /// </summary>
        public void QueueResponse(ICommandResponse response, ResponseProcessType processType, int[] clients = null)
        {
            QueuedCommands.Add(new QueuedTriggerCommand()
            {
                IsRequest = false,
                Response = response,
                ResponseProcessType = processType,
                ResponseClients = clients
            });
        }

        public void QueueRequest(ICommandRequest request)
        {
            QueuedCommands.Add(new QueuedTriggerCommand()
            {
                IsRequest = true,
                Request = request
            });
        }

        /// <summary>
        /// Runs entries in queue order and leaves the list intact, so this call does not empty the
        /// queue.
        /// </summary>
        public void Execute(IServerCommandProcessor commandProcessor)
        {
            foreach (var command in QueuedCommands)
            {
                if (command.IsRequest)
                {
                    commandProcessor.ProcessServerRequest(command.Request);
                }
                else
                {
                    commandProcessor.ProcessServerResponse(command.Response, command.ResponseProcessType, command.ResponseClients);
                }
            }
        }
        
        /// <summary>
        /// Adds entries in the same queue order as Execute and likewise does not clear the list.
        /// </summary>
        public void AddToResponseBuilder(IAbstractCommandResponseBuilder responseBuilder)
        {
            foreach (var command in QueuedCommands)
            {
                if (command.IsRequest)
                {
                    responseBuilder.Add(command.Request);
                }
                else
                {
                    responseBuilder.Add(command.Response, command.ResponseProcessType, command.ResponseClients);
                }
            }
        }
    }
}
