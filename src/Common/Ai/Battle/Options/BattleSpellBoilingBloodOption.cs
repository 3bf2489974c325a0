/*
 * Casts BoilingBlood on the target the decision input reports as the most valuable enemy,
 * overriding only the normal target search, and never reports an extra reason to cast.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellBoilingBloodOption : AbstractBattleCastSpellOption
    {
        public BattleSpellBoilingBloodOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.BoilingBlood;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            // Both success and the target tiles come straight from FindMostValuableEnemyTarget for
            // this commander and spell.
            return decisionInput.FindMostValuableEnemyTarget(Commander, SpellDefinition, out targets);
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
