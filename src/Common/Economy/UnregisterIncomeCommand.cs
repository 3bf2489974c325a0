/*
 * Removes a registered income from a team through the command pipeline. Only server-created
 * requests naming an existing team that holds that income id pass validation. The builder copies
 * both ids into the response, and the executor unregisters the income. Request and response each
 * produce a debug string of their two ids.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Economy
{
    public class UnregisterIncomeCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public Request(int teamId, int uniqueId)
            {
                TeamId = teamId;
                UniqueId = uniqueId;
            }

            public int TeamId;
            public int UniqueId;

            /// <summary>
            /// For team 2 and income 7 this yields "TeamId: 2. UniqueId: 7.".
            /// </summary>
            public string GetDebugInfo()
            {
                return $"TeamId: {TeamId}. UniqueId: {UniqueId}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // All three conditions must hold: the request is server-created, the team is
                // found, and an income is registered under that unique id for that team.
                return new ValidationResult(info.isServerCreatedRequest &&
                                            _adventureFacade.Teams.Get(request.TeamId) != null &&
                                            _adventureFacade.Teams.HasRegisteredIncome(request.TeamId, request.UniqueId));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.UniqueId));
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public Response(int teamId, int uniqueId)
            {
                TeamId = teamId;
                UniqueId = uniqueId;
            }

            public int TeamId;
            public int UniqueId;

            public string GetDebugInfo()
            {
                return $"TeamId: {TeamId}. UniqueId: {UniqueId}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ILog _log;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Failures are handled by side. The message records whether this is a client, both
                // ids and the original exception text.
                try
                {
                    _adventureFacade.Teams.UnregisterIncome(response.TeamId, response.UniqueId);
                }
                catch (Exception e)
                {
                    string msg = $"isClient:{!info.isServer} teamId:{response.TeamId} uniqueId:{response.UniqueId} msg:{e.Message}";
                    
                    // On the server the failure is rethrown as an InvalidOperationException
                    // carrying that message, so the original exception's type and stack are not
                    // kept.
                    if (info.isServer)
                    {
                        throw new InvalidOperationException(msg);
                    }
                    
                    // On a client the error is only logged under the Adventure category, and
                    // execution continues.
                    _log.Error(msg, LogCategory.Adventure);
                }
            }
        }
    }
}
