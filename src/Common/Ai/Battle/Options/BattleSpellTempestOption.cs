/*
 * Decides whether the AI commander should cast Tempest, based only on ranged troops. Both checks
 * refuse when the commander's team is flagged low-aggression or when any allied troop has ranged
 * offense above zero. Otherwise they add up the troop value of enemy troops that have ranged
 * offense. A must-cast needs a total of at least 4000 spread over at least two such troops; a
 * normal cast needs a total of 2000 from any number of them. Both checks leave targets null.
 */
using System.Linq;
using JetBrains.Annotations;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    [UsedImplicitly]
    public class BattleSpellTempestOption : AbstractBattleCastSpellOption
    {
        public BattleSpellTempestOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup)
            : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }

        protected override SpellTypes SpellType => SpellTypes.Tempest;

        private const int MustCastEnemyRangedGoldValueThreshold = 4000;
        private const int MustCastEnemyRangedThreshold = 2;
        private const int NormalCastEnemyRangedGoldValueThreshold = 2000;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            var lowAggression = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).LowAggression;
            if (lowAggression) return false;

            foreach (var troop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
            {
                // A single allied ranged troop rejects the cast, so the loop exits on the first
                // one it finds.
                if (IsRangedCurrently(troop)) return false;
            }

            int totalEnemyRangedValue = 0;
            int numberOfEnemyRanged = 0;
            foreach (var troop in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                if (IsRangedCurrently(troop))
                {
                    totalEnemyRangedValue += FactionLookup.GetTroopValue(troop.Reference);
                    numberOfEnemyRanged += 1;
                }
            }

            // Example: two enemy ranged troops worth 1500 and 2600 total 4100 and pass both
            // limits. One enemy worth 5000 fails the count limit, but it still qualifies for a
            // normal cast.
            if (totalEnemyRangedValue >= MustCastEnemyRangedGoldValueThreshold && numberOfEnemyRanged >= MustCastEnemyRangedThreshold)
                return true;

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            var lowAggression = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).LowAggression;
            if (lowAggression) return false;

            foreach (var troop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
            {
                if (IsRangedCurrently(troop)) return false;
            }

            int totalEnemyRangedValue = 0;
            foreach (var troop in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                if (IsRangedCurrently(troop))
                {
                    totalEnemyRangedValue += FactionLookup.GetTroopValue(troop.Reference);
                }
            }

            // Unlike the must-cast check, this one ignores how many ranged troops make up the
            // total.
            if (totalEnemyRangedValue >= NormalCastEnemyRangedGoldValueThreshold)
                return true;

            return false;
        }

        /// <summary>
        /// Reads the current ranged offense value, so a troop whose ranged offense is reduced to
        /// zero does not count as ranged here.
        /// </summary>
        private bool IsRangedCurrently(IBattleTroopState troop)
        {
            return troop.Stats.RangedAttack.Offense.GetValue() > 0;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput) => false;
        
        protected override bool CanSaveFor => true;
    }
}
