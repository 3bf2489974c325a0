/*
 * Decides where the AI aims Fireball, using FindBestPositionWithoutFriendlyFire to find a cell
 * that hits enemies without hitting allies. The must-cast check asks for a position hitting at
 * least two troops. It accepts that position outright at three or more troops, and otherwise only
 * when every hit troop is worth at least 600. FindTargets accepts any position with at least one
 * troop and stores in _extraGood whether two or more were hit, which ExtraGoodToCast then returns.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellFireballOption : AbstractBattleCastSpellOption
    {
        private const int MinNumberOfTargets = 1;
        private const int ExtraGoodNumberOfTargets = 2;
        private const int MustCastNumberOfTargets = 3;
        private const int MustCastMinTroopValue = 600;

        /// <summary>
        /// Set only by FindTargets, so ExtraGoodToCast reflects the most recent FindTargets call.
        /// </summary>
        private bool _extraGood;
        
        public BattleSpellFireballOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, 
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Fireball;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            var position = decisionInput.FindBestPositionWithoutFriendlyFire(
                Commander, SpellDefinition, ExtraGoodNumberOfTargets, out var troops, null);
            if (position == null)
                return false;
            
            if (troops.Count >= MustCastNumberOfTargets)
            {
                targets = new[] { position.Value.ToVector2Int() };
                return true;
            }

            // With fewer than three troops hit, a single troop below the value threshold is enough
            // to reject the must-cast.
            foreach (var troop in troops)
            {
                if (FactionLookup.GetTroopValue(troop.Reference) < MustCastMinTroopValue)
                    return false;
            }

            targets = new[] { position.Value.ToVector2Int() };
            return true;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            // Cleared first so that a failed search does not leave a stale result from an earlier
            // call.
            _extraGood = false;
            
            var position = decisionInput.FindBestPositionWithoutFriendlyFire(
                Commander, SpellDefinition, MinNumberOfTargets, out var troops, null);

            if (position == null) 
                return false;

            if (troops.Count >= ExtraGoodNumberOfTargets)
            {
                _extraGood = true;
            }

            targets = new [] { position.Value.ToVector2Int() };
            return true;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _extraGood;
        }

        protected override bool CanSaveFor => true;
    }
}
