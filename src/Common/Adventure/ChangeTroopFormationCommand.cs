/*
 * Moves a troop to a formation slot, possibly under a new parent commander or map entity, through
 * a request only the server may create. The validator accepts it only when no troop of the target
 * parent already uses the slot, the troop exists and the request is server-created. The builder
 * reads the troop's current parent from server state and sends it with the target in a Response.
 * The executor then updates the troop's slot, its map entity storage registration, its team and
 * its parent.
 */
using SongsOfConquest.Common.Gamestate.Facade;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class ChangeTroopFormationCommand : ICommandContainer
    {
        public class Request : ICommandRequest, IDebuggableCommandRequest
        {
            public int TroopId;
            /// <summary>
            /// Target slot under the parent given by ParentId and ParentType, not necessarily the
            /// troop's current parent.
            /// </summary>
            public int FormationIndex;
            public int ParentId;
            public TroopParentType ParentType;
            
            public Request(int troopId, int formationIndex, int parentId, TroopParentType parentType)
            {
                TroopId = troopId;
                FormationIndex = formationIndex;
                ParentId = parentId;
                ParentType = parentType;
            }

            public string GetDebugInfo()
            {
                return $"TroopId: {TroopId}. FormationIndex: {FormationIndex}. ParentId: {ParentId}. ParentType: {ParentType}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // All three conditions must hold: no child troop of the target parent already uses
                // FormationIndex, the request came from the server, and the troop exists.
                return new ValidationResult(_adventureFacade.GetChildTroops(request.ParentId, request.ParentType).All(x => x.FormationIndex != request.FormationIndex) && 
                            info.isServerCreatedRequest && _adventureFacade.Troops.Get(request.TroopId) != null);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private SongsOfConquest.Server.Gamestate.IServerAdventureFacade _adventureFacade;
            
            protected override void Build(Request request, int clientID)
            {
                // Reads the parent before the change so the response can carry it as
                // PreviousParentId and PreviousParentType.
                var state = _adventureFacade.Troops.Get(request.TroopId);
                Add(new Response(request.TroopId, request.FormationIndex, request.ParentId, request.ParentType, state.ParentId, state.ParentType), 
                    ResponseProcessType.EXECUTE);
            }
        }

        public class Response : ICommandResponse, IDebuggableCommandResponse
        {
            public int TroopId;
            public int FormationIndex;
            public int ParentId;
            public TroopParentType ParentType;
            /// <summary>
            /// Parent the troop had when the response was built, before the executor applies the
            /// new one.
            /// </summary>
            public int PreviousParentId;
            public TroopParentType PreviousParentType;

            public Response(int troopId, int formationIndex, int parentId, TroopParentType parentType, int previousParentId, TroopParentType previousParentType)
            {
                TroopId = troopId;
                FormationIndex = formationIndex;
                ParentId = parentId;
                ParentType = parentType;
                PreviousParentId = previousParentId;
                PreviousParentType = previousParentType;
            }

            public string GetDebugInfo()
            {
                return $"TroopId: {TroopId}. FormationIndex: {FormationIndex}. ParentId: {ParentId}. ParentType: {ParentType}. PreviousParentId: {PreviousParentId}. PreviousParentType: {PreviousParentType}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var troopState = _adventureFacade.Troops.Get(response.TroopId);
                troopState.FormationIndex = response.FormationIndex;
                // Storage registration changes only when the parent actually changes; a move
                // between slots of the same parent only updates FormationIndex.
                if (troopState.ParentType != response.ParentType || troopState.ParentId != response.ParentId)
                {
                    // Unregistering uses the troop's current parent, which is still the old one
                    // because SetParent runs last.
                    if (troopState.ParentType == TroopParentType.MapEntity)
                    {
                        _adventureFacade.MapEntities.UnregisterStoredTroop(troopState.ParentId, troopState.Id);
                    }
                    
                    if (response.ParentType == TroopParentType.MapEntity)
                    {
                        _adventureFacade.MapEntities.RegisterStoredTroop(response.ParentId, troopState.Id);
                    }
                }

                // A troop joining a different commander takes that commander's team; this compares
                // against the old ParentId, so it must run before SetParent.
                if (response.ParentType == TroopParentType.Commander && troopState.ParentId != response.ParentId)
                {
                    var commanderTeamState = _adventureFacade.Commanders.Get(response.ParentId);
                    troopState.TeamId = commanderTeamState.TeamId;
                }
                

                // Runs last because every check above compares the old parent with the new one.
                troopState.SetParent(response.ParentId, response.ParentType);
            }
        }
    }
}
