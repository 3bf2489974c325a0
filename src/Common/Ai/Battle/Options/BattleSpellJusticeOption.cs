/*
 * Chooses an enemy troop for Justice by valuing the damage the spell would deal to each enemy.
 * Both searches compute total damage as the custom effect value times the number of targets and
 * cap it at each enemy's size. They then look up the troop value for that amount and add 20% when
 * the damage covers the whole stack. The must-cast search needs a value of at least 600 and breaks
 * ties toward the smaller stack. FindTargets needs at least 400, keeps the first of equal values
 * and marks the cast extra good through _extraGood at 1300 or more.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellJusticeOption : AbstractBattleCastSpellOption
    {
        private const int MinTroopValueForMustCast = 600;
        private const int MinTroopValueForExtraGoodToCast = 1300;
        private const int MinTroopValueForNormalCast = 400;
        private bool _extraGood;
        
        public BattleSpellJusticeOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Justice;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            var damage = decisionInput.GetCustomEffectValue(Commander, SpellDefinition) *
                      decisionInput.AmountOfTargets(Commander, SpellDefinition);
            
            var max = int.MinValue;
            IBattleTroopState mostValuable = null;
            foreach (var target in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                // Capping at Size means a stack is never valued for more units than it has.
                var singleTargetDamage = Mathf.Min(damage, target.Stats.Size);
                var troopValue = FactionLookup.GetTroopValue(target.Reference, singleTargetDamage);

                // Example: a base value of 505 gains (int)(505 * 0.2) = 101, giving 606, which
                // clears the must-cast bar of 600.
                if (damage >= target.Stats.Size)
                    troopValue += (int)(troopValue * 0.2f);

                if (troopValue < MinTroopValueForMustCast)
                    continue;
                
                if (troopValue < max)
                    continue;

                // On a tie in value, a target replaces the current choice only if its stack is
                // smaller.
                if (troopValue == max && mostValuable != null && target.Stats.Size >= mostValuable.Stats.Size) 
                    continue;

                max = troopValue;
                mostValuable = target;
            }

            if (mostValuable != null)
            {
                targets = new[] { mostValuable.Position };
                return true;
            }

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            // Reset so that a search with no qualifying enemy leaves ExtraGoodToCast reporting
            // false.
            _extraGood = false;

            var damage = decisionInput.GetCustomEffectValue(Commander, SpellDefinition) *
                         decisionInput.AmountOfTargets(Commander, SpellDefinition);

            var max = int.MinValue;
            IBattleTroopState mostValuable = null;
            foreach (var target in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                var singleTargetDamage = Mathf.Min(damage, target.Stats.Size);
                var troopValue = FactionLookup.GetTroopValue(target.Reference, singleTargetDamage);

                if (damage >= target.Stats.Size)
                    troopValue += (int)(troopValue * 0.2f);

                if (troopValue < MinTroopValueForNormalCast)
                    continue;
                
                // Here ties keep the earlier enemy, unlike in the must-cast search.
                if (troopValue <= max)
                    continue;

                max = troopValue;
                mostValuable = target;
            }

            if (mostValuable != null)
            {
                if (max >= MinTroopValueForExtraGoodToCast)
                {
                    _extraGood = true;
                }
                
                targets = new[] { mostValuable.Position };
                return true;
            }

            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _extraGood;
        }

        protected override bool CanSaveFor => true;
    }
}
