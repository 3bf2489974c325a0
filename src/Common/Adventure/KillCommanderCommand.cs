/*
 * Kills a commander at the server's request. The validator accepts only server-created requests
 * for a commander that exists. The builder adds two client-cosmetic responses: this command's own,
 * and a change of the commander's internal state to Dead that carries the current state as the
 * previous one. Executing the own response sets the commander's position to (-1, -1). If the
 * commander was stored in a building, it also frees that building's storage slot and resets the
 * commander's building id.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class KillCommanderCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int CommanderId;

            public Request(int commanderId)
            {
                CommanderId = commanderId;
            }

            /// <summary>
            /// Text used only for debug output; it shows the id alone.
            /// </summary>
            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                bool commanderExists = _adventureFacade.Commanders.Get(request.CommanderId) != null;
                // Clients can never kill a commander directly, even one they own.
                return new ValidationResult(info.isServerCreatedRequest && commanderExists);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.CommanderId), ResponseProcessType.ClientCosmetic);
                // The previous internal state is read at build time, before either response has
                // run.
                Add(new ChangeCommanderInternalStateCommand.Response(request.CommanderId, Gamestate.Commander.CommanderInternalState.Dead, _adventureFacade.Commanders.Get(request.CommanderId).InternalState), ResponseProcessType.ClientCosmetic);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int CommanderId;
            
            public Response(int commanderId)
            {
                CommanderId = commanderId;
            }

            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _facade;

            // Logic
            protected override void Execute(Response response, ExecutorInfo info)
            {
                ICommanderState commander = _facade.Commanders.Get(response.CommanderId);
                // The commander keeps existing in state; only its position changes to (-1, -1).
                commander.Position = new Vector2Int(-1, -1);

                if (commander.IsStoredInBuilding())
                {
                    var building = _facade.MapEntities.Get(commander.StoredBuildingId);
                    // A missing building or missing storage component skips the slot clearing but
                    // not the id reset below.
                    if (building != null)
                    {
                        if (building.TryGetComponent(out ICommanderStorageComponent component))
                        {
                            // The slot is cleared only if it still names this commander, so
                            // another commander stored there is left alone.
                            if (component.StoredCommanderId == commander.Id)
                            {
                                component.StoredCommanderId = -1;
                            }
                        }
                    }

                    // Reset whenever the commander was stored, even if the building lookup failed.
                    commander.StoredBuildingId = -1;
                }
            }
        }
    }
}
