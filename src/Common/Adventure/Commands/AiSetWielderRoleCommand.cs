/*
 * Assigns an AI role to a commander. The validator first rejects any commander whose owning team
 * is not AI-controlled, logging an error and returning a distinct failure code. Only after that
 * does it require the request to be server-created and validated on the server. A passing request
 * becomes a response with the same commander id and role, executed on the listen server and local
 * client, where it sets the selected role on the commander's AI role state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Commands
{
    public class AiSetWielderRoleCommand : ICommandContainer
    {
        /// <summary>
        /// Failure code returned when the commander's team is not an AI player, distinguishing that
        /// case from the generic server-origin failure.
        /// </summary>
        public const byte TriedToSetRoleForNonAIPlayer = 1;

        public class Request : ICommandRequest
        {
            public int CommanderId;
            public AiRole Role;

            public Request(int commanderId, AiRole role)
            {
                CommanderId = commanderId;
                Role = role;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var wielder = _adventureFacade.Commanders.Get(request.CommanderId);
                var owner = _adventureFacade.Teams.Get(wielder.TeamId);

                // This check runs before the origin check, so a client request for a
                // human-controlled commander logs and fails with this specific code instead of
                // failing as not server-created.
                if (!owner.IsAiPlayer())
                {
                    Debug.LogError($"Tried to set role of a non-AI controlled commander with Id: {request.CommanderId} TeamId: {owner.Id}");
                    return Fail(TriedToSetRoleForNonAIPlayer);
                }
                
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public AiRole Role;

            public Response(int commanderId, AiRole role)
            {
                CommanderId = commanderId;
                Role = role;
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _serverAdventureFacade;

            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.CommanderId, request.Role), ResponseProcessType.ListenServerAndLocalClient);
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Replaces the previously selected role; no other part of the AI role state is
                // changed.
                _adventureFacade.Commanders.Get(response.CommanderId).Ai.Role.SelectedRole = response.Role;
            }
        }
    }
}
