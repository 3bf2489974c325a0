/*
 * Carries a commander's spellbook quickbar change to every client. The Request holds the commander
 * id and slot array. The validator accepts it when the server created it, or when the commander
 * exists and the sending client is on that commander's team. The builder echoes the same values as
 * a Response, and each executor then stores the array on the commander. No length or content
 * checks are made on the array.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Adventure
{
    public class UpdateAdventureSpellQuickbarCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int[] Quickbar;

            public Request(int commanderId, int[] quickbar)
            {
                CommanderId = commanderId;
                Quickbar = quickbar;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                // && binds tighter than ||, so server-created requests pass even when the
                // commander id is unknown.
                return new ValidationResult(info.isServerCreatedRequest || commander != null && _adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // ToAll sends the response to every client, so each client's game state receives
                // the new quickbar.
                Add(new Response(request.CommanderId, request.Quickbar), ResponseProcessType.ToAll);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int[] Quickbar;

            public Response(int commanderId, int[] quickbar)
            {
                CommanderId = commanderId;
                Quickbar = quickbar;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(response.CommanderId);
                if (commander != null)
                {
                    // The whole array is replaced rather than merged slot by slot, and a null
                    // Quickbar is stored as it is.
                    commander.SpellbookQuickbar = response.Quickbar;
                }
                else
                {
                    // A missing commander is only logged, so the update is dropped without failing
                    // the command.
                    Debug.LogWarning($"Trying to update quickbar for commander Id: {response.CommanderId} but it's null");
                }
            }
        }
    }
}
