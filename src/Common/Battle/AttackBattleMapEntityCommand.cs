/*
 * Validates a troop's attack on a map entity and expands it into an ordered chain of follow-up
 * requests. RequestValidator accepts the request only for the troop whose turn it is. The entity
 * must also exist and be among those reachable from the attacker's current position.
 * ResponseBuilder then queues, in order, melee retaliations tried with true, the attack itself,
 * melee retaliations tried with false, the same attack request again, and an automatic turn end.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Entities;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class AttackBattleMapEntityCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int AttackerTroopId;
            public int MapEntityId;

            public Request(int attackerTroopId, int mapEntityId)
            {
                AttackerTroopId = attackerTroopId;
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            /// <summary>
            /// Server-created requests skip the client check; a client may only act while its team
            /// is the current team.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    if (!_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID))
                    {
                        return Fail();
                    }
                }

                IBattleTroopState attacker = _battleFacade.Troops.Current;

                if (request.AttackerTroopId != attacker.Id)
                {
                    return Fail();
                }

                var mapEntity = _battleFacade.MapEntities.Get(request.MapEntityId);

                if (mapEntity == null)
                {
                    return Fail();
                }

                // Both checks must pass: the troop must be able to attack this entity at all, and
                // the entity must be in the list of targets reachable from where the attacker
                // stands.
                if (!attacker.GetCanAttackMapEntityAtAll(mapEntity, false))
                {
                    return Fail();
                }

                var targets = _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(attacker);

                return new ValidationResult(targets.Contains(mapEntity));
            }
        }
        
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var troop = _battleFacade.Troops.Get(request.AttackerTroopId);
                var target = _battleFacade.MapEntities.Get(request.MapEntityId);
                
                DamageType damageType = _battleFacade.Troops.GetDamageType(troop, troop.Position, target);

                // Stays null unless the attack is melee; both loops that read it sit behind the
                // same melee test, so a null list is never iterated.
                List<IBattleTroopState> possibleRetaliations = null;

                if (damageType == DamageType.Melee)
                {
                    // Only the troop list from the splash search is used here: troops hit by the
                    // splash are the candidates for retaliation, and the entity list is discarded.
                    BattleAttackUtilities.GetSplashTargets(_battleFacade, troop, target.Position, damageType, out possibleRetaliations, out List<IMapEntity> _);

                    foreach (var state in possibleRetaliations)
                    {
                        // TryCreateRetaliation is asked twice per troop, with true before the
                        // attack is queued and false after it; a troop can yield a request at
                        // either point, both or neither.
                        if (BattleAttackUtilities.TryCreateRetaliation(troop, state, true, false, out RetaliateBattleTroopCommand.Request retaliateRequest))
                        {
                            Add(retaliateRequest);
                        }
                    }
                }
                
                Add(new PerformBattleMapEntityAttackCommand.Request(request.MapEntityId, request.AttackerTroopId, false));

                if (damageType == DamageType.Melee)
                {
                    foreach (var state in possibleRetaliations)
                    {
                        if (BattleAttackUtilities.TryCreateRetaliation(troop, state, false, false, out RetaliateBattleTroopCommand.Request retaliateRequest))
                        {
                            Add(retaliateRequest);
                        }
                    }
                }

                // Re-queues the same attack after the retaliations; it takes effect only if it
                // passes the RequestValidator checks again in the new state.
                Add(new Request(request.AttackerTroopId, request.MapEntityId));
                // The turn-end request names whichever troop is current at build time.
                Add(new AutoEndBattleTurnCommand.Request(_battleFacade.Troops.Current.Id));
            }
        }
    }
}
