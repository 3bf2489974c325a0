/*
 * Chooses an enemy troop for the Insects spell in two passes. The first pass walks the battle
 * queue for an enemy that can move and whose initiative, after the spell's initiative modifier is
 * added, falls below that of a later troop of another team in the same round; the first match is
 * taken. Failing that, the second pass takes the most valuable enemy that twice the spell's damage
 * would kill.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellBitingInsectsOption : AbstractBattleCastSpellOption
    {
        public BattleSpellBitingInsectsOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Insects;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            var spellDefinition = SpellsLookup.GetSpellDefinition(SpellTypes.Insects);
            // Initiative modifier the spell applies, added to the enemy's initiative in the
            // comparison below.
            var modifierValue = decisionInput.GetBacteriaModifierValue(Commander, spellDefinition, Bacterias.BacteriaModifierType.TroopInitiative);
            for (var i = 0; i < BattleFacade.Queue.Count; i++)
            {
                var currentQueuedTroop = BattleFacade.Queue[i];
                var currentEnemyTroop = BattleFacade.Troops.Get(currentQueuedTroop.Id);
                // Allied troops and troops with zero movement are never chosen by the first pass.
                if (currentEnemyTroop.TeamId == Commander.TeamId || currentEnemyTroop.Stats.Movement.GetValue() == 0)
                {
                    continue;
                }
                // Only queue entries after this troop are compared; the break below treats the
                // first entry of another round as the end of the scan.
                for (int j = i + 1; j < BattleFacade.Queue.Count; j++)
                {
                    // Can't kill a run if the other troop is in the other round
                    var nextQueuedTroop = BattleFacade.Queue[j];
                    if (nextQueuedTroop.Round != currentQueuedTroop.Round)
                    {
                        break;
                    }
                    var nextEnemyTroop = BattleFacade.Troops.Get(nextQueuedTroop.Id);
                    // Example: enemy initiative 6 with a modifier of -2 gives 4, so a later troop
                    // of another team with initiative 5 passes.
                    var willKillInitiative = nextEnemyTroop.TeamId != currentEnemyTroop.TeamId
                        && nextEnemyTroop.Stats.Initiative.GetValue() > (currentEnemyTroop.Stats.Initiative.GetValue() + modifierValue);
                    if (willKillInitiative)
                    {
                        targets = new[] { currentEnemyTroop.Position };
                        return true;
                    }
                }
            }

            var spellDamage = decisionInput.GetCustomEffectValue(Commander, SpellDefinition, GenericBacteriaCustomEffect.Damage);
            var maxValue = int.MinValue;
            IBattleTroopState bestCurrentTroop = null;
            foreach (var currentTroop in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                // Doubled spell damage is the kill test, and ties in troop value keep the earlier
                // enemy.
                if (!decisionInput.WillKill(currentTroop, spellDamage * 2))
                {
                    continue;
                }
                var troopValue = decisionInput.GetTroopValue(currentTroop);
                if (troopValue <= maxValue)
                {
                    continue;
                }
                maxValue = troopValue;
                bestCurrentTroop = currentTroop;
            }
            if (bestCurrentTroop != null)
            {
                targets = new Vector2Int[] { bestCurrentTroop.Position };
                return true;
            }

            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
