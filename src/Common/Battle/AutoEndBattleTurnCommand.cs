/*
 * Decides whether a troop's turn may end automatically and, if so, queues the real turn end. The
 * validator accepts only server-created requests during an active battle. It succeeds at once when
 * the battle outcome is decided or the troop is dead. Otherwise it fails while the troop still has
 * an ability to use before attacking, has moves left, or has an enemy or map entity in reach. A
 * successful check becomes an EndBattleTurnCommand for the same troop.
 */
using Fennelia.Networking;
using System.Linq;
using SongsOfConquest.Common.Battle.States;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class AutoEndBattleTurnCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TroopId;

            public Request(int troopId)
            {
                TroopId = troopId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            [Inject]
            ITroopAbilityUtility _troopAbilityUtility;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                if (!_battleFacade.IsBattleActive)
                {
                    return Fail();
                }

                // Checked before the current-troop test, so a decided battle ends the turn even
                // for a troop that is not the queue's current troop.
                if (IsBattleOver())
                {
                    return Succeed();
                }

                if (request.TroopId != _battleFacade.Queue.CurrentTroopId)
                {
                    return Fail();
                }

                IBattleTroopState state = _battleFacade.Troops.Get(request.TroopId);

                if (!state.GetIsAlive())
                {
                    return Succeed();
                }

                // The ability check blocks the turn end only while no attack has been made yet.
                if (_troopAbilityUtility.GetDoesMeetRequirementsForAbility(state.Id) && state.AttacksMade == 0)
                {
                    return Fail();
                }
                
                if (state.MovesLeft > 0)
                {
                    return Fail();
                }

                // Reach is checked only when the troop can attack at all; a single attackable
                // enemy or entity keeps the turn open.
                if (state.GetCanAttackAtAll(false))
                {
                    var enemies = _battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(state);

                    var entities = _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(state);

                    if (enemies.Any() || entities.Any())
                    {
                        return Fail();
                    }
                }

                return Succeed();
            }

            private bool IsBattleOver()
            {
                return BattleCalculator.GetBattleOutcome(_battleFacade.Commanders.Attacker, _battleFacade.Commanders.Defender, _battleFacade.Troops.All) != BattleOutcome.BattleInProgress;
            }
        }
        
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                Add(new EndBattleTurnCommand.Request(request.TroopId));
            }
        }
    }
}
