/*
 * Tallies one battle troop's statistics by watching executed command responses. The constructor
 * records the troop's id, reference, starting size and garrison status. HandleResponseExecuted
 * then adds to damage inflicted, damage taken, moves and ability uses whenever a response names
 * this troop. Responses of other types, or about other troops, change nothing.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Statistics;
using Fennelia.Networking;

namespace SongsOfConquest.Server.Statistics
{
    public class BattleTroopStatisticsCollector : IStatistic
    {
        /// <summary>
        /// Filled in place as responses arrive, so anyone reading it sees running totals.
        /// </summary>
        public BattleTroopStatistics Stats { get; }


        public BattleTroopStatisticsCollector(IBattleTroopState battleTroop)
        {

            // Size and garrison status are copied at construction, so they describe the troop
            // before any response is handled.
            Stats = new BattleTroopStatistics
            {
                Id = battleTroop.Id,
                Reference = battleTroop.Reference,
                DamageTaken = new DamageStatistics(),
                DamageInflicted = new DamageStatistics(),
                Moves = 0,
                UnitsBeforeFight = battleTroop.Stats.Size,
                IsFromGarrison = battleTroop.Statuses.Contains(BacteriaOwnerStatus.Garrison)
            };
        }

        public void HandleResponseExecuted(ICommandResponse response)
        {
            switch (response)
            {
                case PerformBattleTroopAttackCommand.Response attackResponse:
                    HandleAttackBattleStackCommand(attackResponse);
                    break;
                case DamageBattleTroopCommand.Response damageResponse:
                    HandleDamageBattleStackCommand(damageResponse);
                    break;
                case MoveBattleTroopCommand.Response moveResponse:
                    HandleMoveBattleStackCommand(moveResponse);
                    break;
                case TroopAbilityActivationCompleteCommand.Response abilityCompleteResponse:
                    HandleTroopAbilityActivationCompleteCommand(abilityCompleteResponse);
                    break;
            }
        }


        private void HandleAttackBattleStackCommand(PerformBattleTroopAttackCommand.Response response)
        {
            // Counts damage only when this troop is the attacker; damage the troop receives is
            // counted from DamageBattleTroop responses instead.
            if (response.AttackerTroopId == Stats.Id)
            {
                Stats.DamageInflicted.Add(response.Damage);
            }
        }

        private void HandleDamageBattleStackCommand(DamageBattleTroopCommand.Response response)
        {
            if (response.Damage.StateId == Stats.Id)
            {
                Stats.DamageTaken.Add(response.Damage);
            }
        }

        private void HandleMoveBattleStackCommand(MoveBattleTroopCommand.Response response)
        {
            if (response.Id == Stats.Id)
            {
                // A path of n positions is n - 1 steps, so a move along 4 positions adds 3.
                Stats.Moves += response.Path.Length - 1;
            }
        }

        private void HandleTroopAbilityActivationCompleteCommand(TroopAbilityActivationCompleteCommand.Response response)
        {
            if (response.BattleTroopId == Stats.Id)
            {
                // Incremented once per completed ability activation.
                Stats.AbilityUses++;
            }
        }
    }

}
