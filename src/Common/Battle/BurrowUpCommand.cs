/*
 * Ends a burrow started by BurrowDownCommand, for a living troop that is burrowing. The builder
 * checks whether the stored BurrowTarget is still walkable and sends a Response saying whether the
 * troop surfaces there. It then removes the three burrow restrictions and fires a battle trigger
 * where the troop ends up. The executor moves the troop on success, clears its target and resets
 * its turn flags.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class BurrowUpCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TroopId;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                var troop = _battleFacade.Troops.Get(request.TroopId);

                if (troop == null)
                {
                    return Fail();
                }

                if (!troop.IsBurrowing)
                {
                    return Fail();
                }

                if (!troop.GetIsAlive())
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                IBattleTroopState troop = _battleFacade.Troops.Get(request.TroopId);
                Vector2Int triggeredAt;
                
                // Walkability is checked again at surfacing time. If the target is no longer
                // walkable for the team, the troop stays where it burrowed and the trigger fires
                // at that position instead.
                if (_battleFacade.Level.IsWalkable(troop.TeamId, troop.BurrowTarget.Value))
                {
                    AddBattleResponse(
                        new Response
                        {
                            TroopId = request.TroopId,
                            BurrowSuccess = true,
                            Target = troop.BurrowTarget.Value
                        });
                    
                    // Only a successful surfacing changes the position, so only this branch queues
                    // the position-based bacteria update.
                    Add(new UpdateBattlePositionBacteriasCommand.Request(request.TroopId));

                    triggeredAt = troop.BurrowTarget.Value;
                }
                else
                {
                    AddBattleResponse(
                        new Response
                        {
                            TroopId = request.TroopId,
                            BurrowSuccess = false,
                            Target = troop.BurrowTarget.Value
                        });

                    triggeredAt = troop.Position;
                }
                
                // In queue order, the trigger comes after invulnerability and magic immunity are
                // removed, but before zone of control stops being ignored.
                Add(new RemoveBattleTroopRestrictionCommand.Request(request.TroopId, BattleTroopRestriction.Invulnerable));
                Add(new RemoveBattleTroopRestrictionCommand.Request(request.TroopId, BattleTroopRestriction.MagicImmunity));
                Add(new BattleTriggerCommand.Request(troop.Id, triggeredAt, triggeredAt));
                Add(new RemoveBattleTroopRestrictionCommand.Request(request.TroopId, BattleTroopRestriction.IgnoresZoneOfControl));
            }
        }

        public class Response : ICommandResponse
        {
            public int TroopId;
            public bool BurrowSuccess;
            public Vector2Int Target;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                IBattleTroopState troop = _battleFacade.Troops.Get(response.TroopId);
                
                if (response.BurrowSuccess)
                {
                    // Moves to the troop's stored BurrowTarget, read before it is cleared below;
                    // the response's Target field is not used here.
                    _battleFacade.Troops.UpdatePosition(response.TroopId, troop.BurrowTarget.Value);
                }

                troop.BurrowTarget = null;

                // Counts all of the troop's remaining moves as taken.
                troop.MovesTaken += troop.MovesLeft;
                // Restores attacks of opportunity, which BurrowDownCommand turned off, and clears
                // HasActivatedAbility.
                troop.Stats.CanPerformAttacksOfOpportunity = true;
                troop.HasActivatedAbility = false;
            }
        }
    }
}
