/*
 * Applies the result of a commander interacting with a neighbouring map entity. The request names
 * the component by its assembly-qualified type name and carries the result as JSON. Validation
 * checks four things: the interaction point, that the entity has the component, that the commander
 * is on turn and adjacent, and that the client may make a turn. The builder sends clients a
 * response that marks the commander as last used, then deserializes the result and passes it to
 * the server component. For AI teams it also queues a movement decrease equal to the interaction
 * cost.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Newtonsoft.Json;
using UnityEngine;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Adventure;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class SendInteractionResultCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  int InteractorId;
            public  UnityEngine.Vector2Int InteractionPoint;
            public string ComponentTypeName;
            public  string ResultJson;

            public Request(int interactorId, Vector2Int interactionPoint, Type componentType, string resultJson)
            {
                InteractorId = interactorId;
                InteractionPoint = interactionPoint;
                // The assembly-qualified name lets Type.GetType resolve the component type again
                // in the validator and builder.
                ComponentTypeName = componentType.AssemblyQualifiedName;
                ResultJson = resultJson;
            }
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                // An unknown interactor gives team -1, and ValidateCommander then returns false
                // because the commander is null.
                int teamId =  GetTeamId (request.InteractorId);
                bool isInteraction = _adventureFacade.MapEntities.IsInteractionPoint(teamId, request.InteractionPoint);
                IMapEntity mapEntity = _adventureFacade.MapEntities.GetAt(teamId, request.InteractionPoint);
                
                // Server-created requests skip the client turn check; all other requests need the
                // sending client to be allowed to make a turn.
                return new ValidationResult (
                    isInteraction &&
                    mapEntity.HasComponent(Type.GetType(request.ComponentTypeName)) &&
                    ValidateCommander (request.InteractorId, request.InteractionPoint) && (info.isServerCreatedRequest || _adventureFacade.Teams.IsClientAllowedToMakeTurn (clientID)));
            }

            private int GetTeamId (int interactorId)
            {
                ICommanderState commanderState = _adventureFacade.Commanders.Get (interactorId);
                
                if (commanderState != null)
                    return commanderState.TeamId;
                
                return -1;
            }

            private bool ValidateCommander (int commanderId, Vector2Int interactPosition)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get (commanderId);
                // The commander must belong to the team on turn and stand on a tile neighbouring
                // the interaction point.
                return commander != null &&
                    _adventureFacade.Teams.IsInCurrentTurn (commander.TeamId) &&
                    _adventureFacade.Level.AreNeighbors (commander.Position, interactPosition);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] 
            private IServerAdventureFacade _adventureFacade;
            [Inject]
            private IObjectSerializer _serializer;

            protected override void Build (Request request, int clientID)
            {
                ICommanderState commanderState = _adventureFacade.Commanders.Get (request.InteractorId);
                ITeamState teamState = _adventureFacade.Teams.Get(commanderState.TeamId);
                IMapEntity mapEntity = _adventureFacade.MapEntities.GetAt(commanderState.TeamId, request.InteractionPoint);
                
                // The response is queued before the result is handled and carries only ids and the
                // type name, not the result itself.
                Add(new Response (request.InteractorId, mapEntity.Id, request.ComponentTypeName), ResponseProcessType.ClientsOnly);
                                
                // The as cast yields null when the component is not a server component.
                IServerMapEntityComponent component = mapEntity.GetComponent(Type.GetType(request.ComponentTypeName)) as IServerMapEntityComponent;
                IMapEntityResult result = _serializer.Deserialize<IMapEntityResult> (request.ResultJson);
                // The cost is taken before the result is handled, so a visit or claim it records
                // does not change it.
                float interactionCost = component.GetInteractionCost(commanderState.Id);
                component.HandleInteractResult (request.InteractorId, result);
                
                // Only AI teams have the interaction cost taken from movement by this command.
                if (teamState.IsAiPlayer ())
                {
                    Add (new DecreaseCommanderMovementCommand.Request(commanderState.Id, interactionCost));
                }
            }
        }

        public class Response:ICommandResponse
        {
            public int InteractorId;
            public int MapEntityId;
            public string ComponentTypeName;

            public Response (int interactorId, int mapEntityId, string componentTypeName)
            {
                InteractorId = interactorId;
                MapEntityId = mapEntityId;
                ComponentTypeName = componentTypeName;
            }
        }
        
        public class ResponseExecutor:AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            ICommonAdventureFacade _adventureFacade;

            protected override void Execute (Response response, ExecutorInfo info)
            {
                // The only client-side effect is recording this commander as the last one used.
                _adventureFacade.Commanders.SetAsLastUsed (response.InteractorId);
            }
        }
    }
}
