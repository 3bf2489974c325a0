/*
 * Lets the battle AI cast Stand Fast whenever the base option logic asks. Target search always
 * succeeds without positions, and the cast is always reported as extra good.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellStandFastOption : AbstractBattleCastSpellOption
    {
        public BattleSpellStandFastOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }
        
        protected override SpellTypes SpellType => SpellTypes.StandFast;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            // No positions are produced; success alone signals that the spell may be cast.
            targets = null;
            return true;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return true;
        }

        protected override bool CanSaveFor => true;
    }
}
