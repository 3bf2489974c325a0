/*
 * Scores a chain-lightning cast by trying every enemy as the first target and counting how many
 * troops the chain would hit and kill. FindBestTarget does this search for both
 * FindMustCastTargets and FindTargets. Each turns the hit and kill counts into a weighted score
 * and compares it with its own thresholds. FindTargets also records in _extraGood whether the
 * score reached the higher bar, and ExtraGoodToCast returns that flag, so it reflects the most
 * recent FindTargets call.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellChainLightningOption : AbstractBattleCastSpellOption
    {
        private const int MustCastScoreThreshold = 5;
        private const int NormalCastScoreThreshold = 2;
        private const int NormalCastExtraGoodScoreThreshold = 4;

        /// <summary>
        /// Hits weigh twice as much as kills in the cast score: two hits and one kill give 2*2 +
        /// 1*1 = 5, which reaches MustCastScoreThreshold.
        /// </summary>
        private const int HitScore = 2;
        private const int KillScore = 1;

        private bool _extraGood;
        /// <summary>
        /// Passed to GetChainTargets as the chain limit for each candidate first target.
        /// </summary>
        private const int MaxChainsForSpell = 2;

        public BattleSpellChainLightningOption(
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

        protected override SpellTypes SpellType => SpellTypes.ChainLightning;

        protected override bool FindMustCastTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;
            var target = FindBestTarget(
                decisionInput,
                out var numOfEnemiesHit,
                out var numOfEnemiesKilled);

            var score = numOfEnemiesHit * HitScore + numOfEnemiesKilled * KillScore;
            if (score >= MustCastScoreThreshold)
            {
                targets = new[] { target.Position };
                return true;
            }

            // A must-cast also happens when only one opposing troop remains and the chain hits it.
            var enemiesCount = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId).Count();
            // A single hit scores only 2, below the must-cast bar of 5, so this last-enemy case
            // needs its own rule.
            if (enemiesCount == 1 && numOfEnemiesHit == 1)
            {
                targets = new[] { target.Position };
                return true;
            }

            return false;
        }

        protected override bool FindTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            // Cleared before the search so that a call finding no target leaves no extra-good
            // verdict from an earlier call.
            _extraGood = false;

            var target = FindBestTarget(
                decisionInput,
                out var numOfEnemiesHit,
                out var numOfEnemiesKilled);

            var score = numOfEnemiesHit * HitScore + numOfEnemiesKilled * KillScore;
            // One hit (score 2) is enough for a normal cast, and two hits (score 4) or more also
            // mark the cast as extra good.
            if (score >= NormalCastScoreThreshold)
            {
                if (score >= NormalCastExtraGoodScoreThreshold)
                {
                    _extraGood = true;
                }

                targets = new[] { target.Position };
                return true;
            }

            return false;
        }

        private IBattleTroopState FindBestTarget(
            BattleDecisionInput decisionInput,
            out int numOfEnemiesHit,
            out int numOfEnemiesKilled)
        {
            // Both counts stay 0 and the result stays null when no enemy yields a chain that
            // spares the commander's own troops.
            numOfEnemiesHit = 0;
            numOfEnemiesKilled = 0;

            IBattleTroopState bestTarget = null;
            var bestValue = 0;

            var bonusMultiplier = decisionInput.GetCustomEffectValue(
                Commander,
                SpellDefinition,
                GenericBacteriaCustomEffect.ChainFromTarget);

            foreach (var target in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                var chainTargets =
                    AttackChainFromTargetCommand.GetChainTargets(target, BattleFacade, MaxChainsForSpell);

                var hitAnyOfOwnTroops = false;
                var killedTroops = 0;

                // Any own troop in the chain disqualifies the whole candidate, and kills counted
                // before it are dropped with it.
                foreach (var chainTarget in chainTargets)
                {
                    if (chainTarget.TeamId == Commander.TeamId)
                    {
                        hitAnyOfOwnTroops = true;
                        break;
                    }

                    // The multiplier from the ChainFromTarget custom effect is passed into the
                    // kill prediction for every troop in the chain.
                    if (decisionInput.WillKill(chainTarget, bonusMultiplier))
                    {
                        killedTroops += 1;
                    }
                }

                if (hitAnyOfOwnTroops)
                {
                    continue;
                }

                // Candidates are ranked by hits plus kills, not by the weighted score. The strict
                // comparison keeps the earliest of equal candidates, and since bestValue starts at
                // 0, a chain must reach at least one troop to be picked.
                var newValue = chainTargets.Count + killedTroops;
                if (newValue <= bestValue)
                {
                    continue;
                }

                numOfEnemiesHit = chainTargets.Count;
                numOfEnemiesKilled = killedTroops;
                bestTarget = target;
                bestValue = newValue;
            }

            return bestTarget;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _extraGood;
        }

        protected override bool CanSaveFor => true;
    }
}
