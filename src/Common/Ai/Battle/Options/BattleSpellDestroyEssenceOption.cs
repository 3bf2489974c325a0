/*
 * Aims the destroy-essence spell at the enemy troops carrying the most essence, up to the number
 * of targets the commander's highest available tier allows. FindTargets stores the total essence
 * of the chosen troops. ExtraGoodToCast compares that total with a threshold, so it reflects the
 * last FindTargets call.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellDestroyEssenceOption : AbstractBattleCastSpellOption
    {
        private const int AlwaysGoodEssenceDestroyedThreshold = 4;

        private int _essenceDestroyed;

        public BattleSpellDestroyEssenceOption(
            ICommonBattleFacade battleFacade,
            ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler,
            IFactionLookup factionLookup) : base(
            battleFacade,
            spellsLookup,
            spellHandler,
            factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.SpellOfDestroyEssence;

        protected override bool FindTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            // No cast against an opponent whose essence wallet is always empty, or when the team
            // has low aggression.
            if (BattleFacade.Commanders.Opponent.EssenceWallet.AlwaysEmpty)
            {
                return false;
            }

            var teamInBattle = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            if (teamInBattle.LowAggression)
            {
                return false;
            }

            var maxAmountOfTargets =
                SpellDefinition.GetHighestAvailableTier(Commander).AmountOfTargets;
            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId).ToList();
            // When the spell can hit every enemy, all enemies are taken; otherwise the ones with
            // the largest summed essence are taken. With room for 2 and enemies holding 3, 1 and
            // 0, the first two are picked for a total of 4, which reaches the extra-good
            // threshold.
            var chosenTargets = maxAmountOfTargets < enemies.Count
                ? enemies.OrderByDescending(t => t.Stats.Essences.GetAllEssences().Sum(e => e.Item2))
                    .Take(maxAmountOfTargets)
                : enemies;

            _essenceDestroyed = chosenTargets.Sum(t =>
                t.Stats.Essences.GetAllEssences().Sum(e => e.Item2));

            // If the chosen troops hold no essence at all, the total is 0 and there is no cast.
            if (_essenceDestroyed > 0)
            {
                targets = chosenTargets.Select(t => t.Position).ToArray();
                return true;
            }

            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _essenceDestroyed >= AlwaysGoodEssenceDestroyedThreshold;
        }

        protected override bool CanSaveFor => true;
    }
}
