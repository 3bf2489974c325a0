/*
 * Picks a single target tile for the ArcaneExplosion spell by asking the decision input for the
 * best position that avoids friendly fire, with a required hit count of three on the must-cast
 * path and two on the normal path; both paths wrap the found position in a one-element array, and
 * report false with null targets when no position is found.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellArcaneExplosionOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// Hit count passed for a normal cast; it is lower than the must-cast count, so smaller
        /// groups still qualify on this path.
        /// </summary>
        private const int MinNumberOfTargets = 2;
        private const int MustCastNumberOfTargets = 3;

        public BattleSpellArcaneExplosionOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.ArcaneExplosion;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            var targetPosition = decisionInput.FindBestPositionWithoutFriendlyFire(Commander, SpellDefinition, MustCastNumberOfTargets, out var _);
            if (targetPosition != null)
            {
                targets = new Vector2Int[] { targetPosition.Value.ToVector2Int() };
                return true;
            }

            targets = null;
            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            var targetPosition = decisionInput.FindBestPositionWithoutFriendlyFire(Commander, SpellDefinition, MinNumberOfTargets, out var _);
            if (targetPosition != null)
            {
                targets = new Vector2Int[] { targetPosition.Value.ToVector2Int() };
                return true;
            }

            targets = null;
            return false;
        }

        /// <summary>
        /// No extra reason to favour this spell is ever reported.
        /// </summary>
        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
