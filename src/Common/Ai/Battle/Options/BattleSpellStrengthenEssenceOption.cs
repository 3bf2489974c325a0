/*
 * Guides the battle AI's use of the StrengthenSoul spell on allied troops, ranking candidates by
 * the essences they carry. Both target paths draw from GetBestTargets, which drops allies already
 * holding one of the three ExtraTeethBuff bacterias and trims the rest to the highest tier's
 * target count. The must-cast path triggers when any full-size, unbuffed ally holds at least 3
 * essences. The normal path casts only when the chosen targets' essences together exceed the
 * spell's converted cost.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellStrengthenEssenceOption : AbstractBattleCastSpellOption
    {
        public BattleSpellStrengthenEssenceOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }
        
        protected override SpellTypes SpellType => SpellTypes.StrengthenSoul;

        private const int MustCastEssenceAmountThreshold = 3;
        
        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            // If any ally at full troop size has enough essences and does not already have this buff, cast on the best targets
            if (BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId).Any(t =>
                    t.Stats.Size >= t.Stats.MaxTroopSize.OriginalValue &&
                    t.Stats.Essences.GetAllEssences().Sum(e => e.Item2) >= MustCastEssenceAmountThreshold &&
                    !AlreadyBuffed(t)))
            {
                // Full size is checked against MaxTroopSize.OriginalValue, while the tie-break in
                // GetBestTargets uses the current GetValue. The returned targets may include
                // allies other than the one that triggered the cast.
                targets = GetBestTargets().Select(t => t.Position).ToArray();
                return true;
            }
            targets = null;
            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            var possibleTargets = GetBestTargets();
            // For example, three targets with 2, 3 and 1 essences sum to 6, which passes only when
            // ConvertedCost is below 6.
            if (possibleTargets.Sum(t => t.Stats.Essences.GetAllEssences().Sum(e => e.Item2)) > SpellDefinition.ConvertedCost)
            {
                targets = possibleTargets.Select(t => t.Position).ToArray();
                return true;
            }
            targets = null;
            return false;
        }

        private IEnumerable<IBattleTroopState> GetBestTargets()
        {
            // Find the best targets
            var maxTargets = SpellDefinition.GetHighestAvailableTier(Commander).AmountOfTargets;
            var possibleTargets = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId).Where(t => !AlreadyBuffed(t)).ToList();
            // With no more candidates than the tier allows, all are returned unsorted. Otherwise,
            // ties on essence count go to the troop nearer its maximum size, so 9 of 10 beats 5 of
            // 10.
            if (maxTargets < possibleTargets.Count)
            {
                return possibleTargets
                    .OrderByDescending(t => t.Stats.Essences.GetAllEssences().Sum(e => e.Item2))
                    // Include the largest first so we get the most bang for our buck
                    .ThenByDescending(t => (float) t.Stats.Size / (float) t.Stats.MaxTroopSize.GetValue())
                    .Take(maxTargets);
            }
            return possibleTargets;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;

        private bool AlreadyBuffed(IBattleTroopState troop)
        {
            return troop.Bacterias.Any(bacRef => bacRef.BacteriaType == BacteriaTypes.ExtraTeethBuff1 ||
                                                 bacRef.BacteriaType == BacteriaTypes.ExtraTeethBuff2 ||
                                                 bacRef.BacteriaType == BacteriaTypes.ExtraTeethBuff3);
        }
    }
}
