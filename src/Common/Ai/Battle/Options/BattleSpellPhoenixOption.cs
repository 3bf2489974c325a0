/*
 * Chooses a centre tile for the Phoenix area spell among the enemy troops' positions. The
 * must-cast path looks for the enemy tile whose area hits the most enemies. It casts only when at
 * least two enemies are hit or a single enemy remains. The normal path takes the first enemy,
 * after shuffling, whose area hits any enemy. The option never reports extra good.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellPhoenixOption : AbstractBattleCastSpellOption
    {
        private const int MustCastMinNumberOfTargets = 2;

        public BattleSpellPhoenixOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Phoenix;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            // The spell's area offsets are computed once and reused for every candidate centre.
            List<Vector2Int> translatedTargetTiles = decisionInput.GetRelativeTargetTiles(Commander, SpellDefinition);

            int maxHit = 0;
            Vector2Int? maxHitCenter = null;

            IEnumerable<IBattleTroopState> enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);

            foreach (IBattleTroopState enemy in enemies)
            {
                int hitEnemies = decisionInput.NumOfHitEnemiesAtPosition(Commander, enemy.Position, translatedTargetTiles);

                // Strictly greater, so ties keep the first enemy found. If every centre hits zero
                // enemies, maxHitCenter stays null.
                if (hitEnemies > maxHit)
                {
                    maxHit = hitEnemies;
                    maxHitCenter = enemy.Position;
                }
            }

            if (!maxHitCenter.HasValue)
            {
                return false; // The spell didnt hit any enemies at all
            }

            // Only cast if at least two enemies are hit, or if there is only a single enemy left
            if (maxHit >= MustCastMinNumberOfTargets || enemies.Count() == 1)
            {
                targets = new[] { maxHitCenter.Value };

                return true;
            }

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            List<Vector2Int> translatedTargetTiles = decisionInput.GetRelativeTargetTiles(Commander, SpellDefinition);

            List<IBattleTroopState> spellTargets =
                BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId).ToList();
            // The list is reordered before the scan. The chosen tile is the first one that hits
            // anything, not the best one.
            spellTargets.Shuffle();

            foreach (IBattleTroopState spellTarget in spellTargets)
            {
                if (decisionInput.NumOfHitEnemiesAtPosition(Commander, spellTarget.Position,
                        translatedTargetTiles) > 0)
                {
                    targets = new[] { spellTarget.Position };
                    return true;
                }
            }

            targets = null;
            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
