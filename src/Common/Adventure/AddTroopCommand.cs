/*
 * Creates one troop under a given parent at a chosen formation slot. The validator rejects a slot
 * that is already taken (except under a garrison), a negative slot, or a slot beyond a commander's
 * Command stat. After those checks, only server-created requests pass. The server builder creates
 * the troop state, attaches it to the parent, gives it the parent's team and slot, and wraps it in
 * a response. Each executor adds that troop to its own facade's troop store. For a map entity
 * parent, the executor also registers the troop with that entity.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Server.Gamestate;

using Zenject;
using System.Linq;

namespace SongsOfConquest.Common.Adventure
{
    public class AddTroopCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int ParentId;
            public TroopParentType ParentType;
            public int FormationIndex;
            public TroopReference TroopReference;

            /// <summary>
            /// Commander overload: the parent type is fixed to Commander and the parent id is taken
            /// from the commander state, so callers only choose the unit, amount, upgrade and slot.
            /// </summary>
            public Request(
                ICommanderState commander,
                int factionIndex,
                int unitIndex,
                int amount,
                TroopUpgradeType upgradeType,
                int formationIndex
            )
            {
                ParentId = commander.Id;
                ParentType = TroopParentType.Commander;
                FormationIndex = formationIndex;
                TroopReference = new TroopReference(factionIndex, unitIndex, amount, upgradeType);
            }

            /// <summary>
            /// General overload for any parent type; BuyTroopsCommand uses it to fill empty
            /// formation slots.
            /// </summary>
            public Request(
                int parentId,
                TroopParentType parentType,
                int factionIndex,
                int unitIndex,
                int amount,
                TroopUpgradeType upgradeType,
                int formationIndex
            )
            {
                ParentId = parentId;
                ParentType = parentType;
                TroopReference = new TroopReference(factionIndex, unitIndex, amount, upgradeType);
                FormationIndex = formationIndex;
            }

            public string GetDebugInfo()
            {
                return $"ParentId: {ParentId}. ParentType: {ParentType}. FormationIndex: {FormationIndex}. TroopReference: {TroopReference}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Garrison parents skip the slot clash test, so several garrison troops can pass
                // with the same formation index. For any other parent, an index already used by
                // one of its child troops is rejected.
                var childTroops = _adventureFacade.GetChildTroops(request.ParentId, request.ParentType);
                if (request.ParentType != TroopParentType.Garrison && childTroops.Any(x => x.FormationIndex == request.FormationIndex)) return Fail();
                if (request.FormationIndex < 0) return Fail();
                // A commander's Command stat caps the slot index: with Command 5, indices 0 to 4
                // pass and 5 fails.
                if (request.ParentType == TroopParentType.Commander && 
                    request.FormationIndex >= _adventureFacade.Commanders.Get(request.ParentId).Stats.Command.GetValue())
                {
                    return Fail();
                }

                // The result is the server-created flag itself, so a request that passes every
                // check above is still valid only when the server created it.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // The troop is created in the server facade and given its parent, team and slot
                // before it is cast to TroopState for the response, so the response carries the
                // finished state.
                var troop = _adventureFacade.Troops.Create(request.TroopReference);
                troop.SetParent(request.ParentId, request.ParentType);
                troop.TeamId = GetParentTeamId(request);
                troop.FormationIndex = request.FormationIndex;
                // Only troops under a garrison get the Garrison status added here.
                if (troop.ParentType == TroopParentType.Garrison)
                {
                    troop.Statuses.Add(BacteriaOwnerStatus.Garrison);
                }

                Add(new Response((TroopState)troop));
            }

            /// <summary>
            /// Finds the owning team: the commander's own team, or the owner of the map entity for
            /// map entity and garrison parents. Any other parent type throws. A result of -1,
            /// meaning no owner, falls back to the first neutral team, and stays -1 if there is no
            /// neutral team.
            /// </summary>
            private int GetParentTeamId(Request request)
            {
                int teamId = -1;
                switch (request.ParentType)
                {
                    case TroopParentType.Commander:
                        teamId = _adventureFacade.Commanders.Get(request.ParentId).TeamId;
                        break;
                    case TroopParentType.MapEntity:
                    case TroopParentType.Garrison:
                        teamId = _adventureFacade.MapEntities.GetOwningTeamId(request.ParentId);
                        break;
                    default:
                        throw new System.InvalidOperationException($"Cannot add troops to a parent of {request.ParentType}. Code does not support it!");
                }
                
                if (teamId != -1) 
                    return teamId;
                
                var neutralTeam = _adventureFacade.Teams.All.FirstOrDefault(x => x.GetIsNeutral());
                teamId = neutralTeam != null ? neutralTeam.Id : -1;

                return teamId;
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public TroopState Troop;

            public Response(TroopState troop)
            {
                Troop = troop;
            }

            public string GetDebugInfo()
            {
                return $"TroopId: {Troop.Id}. TroopReference: {Troop.Reference}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Only map entity parents also register the new troop's id with the entity.
                _adventureFacade.Troops.Add(response.Troop);
                if (response.Troop.ParentType == TroopParentType.MapEntity)
                {
                    _adventureFacade.MapEntities.RegisterStoredTroop(response.Troop.ParentId, response.Troop.Id);
                }
            }
        }
    }
}
