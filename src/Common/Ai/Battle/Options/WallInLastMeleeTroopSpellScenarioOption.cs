/*
 * Plans a flair play for when every troop on the commander's side is ranged and the enemy has
 * exactly one troop, which is melee: fill every tile that troop could move to with Wall summons.
 * The consideration gathers those tiles, checks each one, checks that the commander can afford
 * enough casts, and stores the tiles in _targetPoints. Execute then empties that list in batches
 * of the tier's target count. Reinitialize must bind the commander before the consideration runs,
 * and Execute depends on the list the consideration filled.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Fennelia.Utilities;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    [UsedImplicitly]
    public class WallInLastMeleeTroopSpellScenarioOption : PoolableBattleOption, IReinitializable<ICommanderState>
    {
        private readonly ICommonBattleFacade _battleFacade;
        private readonly ICommonSpellHandler _spellHandler;
        private readonly ISpellsLookup _spellsLookup;

        private ICommanderState _commander;

        private List<Vector2Int> _targetPoints;

        public WallInLastMeleeTroopSpellScenarioOption(ICommonBattleFacade battleFacade, ICommonSpellHandler spellHandler, ISpellsLookup spellsLookup)
        {
            _battleFacade = battleFacade;
            _spellHandler = spellHandler;
            _spellsLookup = spellsLookup;
        }

        public override int InitialPoolCount => 1;

        public void Reinitialize(ICommanderState castingCommander)
        {
            _commander = castingCommander;
            _targetPoints = null;
        }

        protected override void InitConsiderations()
        {
            Consider("Do, or do not",
                _ => {
                    var teamEnemies = _battleFacade.Troops.GetAllEnemiesOf(_commander.TeamId).ToList();
                    // Applies only when exactly one enemy troop remains.
                    if (teamEnemies.Count != 1) return UtilityCalculation.ThrowAway;
                    var enemyTroop = teamEnemies[0];

                    if (enemyTroop.GetIsRanged()) return UtilityCalculation.ThrowAway;

                    var teamAllies = _battleFacade.Troops.GetAliveTroopsForTeam(_commander.TeamId).ToList();
                    // Every allied troop must be ranged, and none may already stand next to the
                    // enemy.
                    if (teamAllies.Any(troop => !troop.GetIsRanged())) return UtilityCalculation.ThrowAway;
                    if (teamAllies.Any(troop => _battleFacade.Level.AreNeighbors(troop.Position.ToInt2(), enemyTroop.Position.ToInt2())))
                        return UtilityCalculation.ThrowAway;

                    // Collects the tiles the enemy can reach with its full movement stat from its
                    // current position. The cast to IMapLookup gives access to PointsWithinReach.
                    _targetPoints = ((IMapLookup)_battleFacade.Level).PointsWithinReach(enemyTroop, enemyTroop.Position, enemyTroop.Stats.Movement.GetValue()).Select(p => p.point.ToVector2Int()).ToList();
                    // The enemy's own tile is removed, leaving only the tiles around it to fill.
                    _targetPoints.Remove(enemyTroop.Position);
                    if (_targetPoints.Count == 0) return UtilityCalculation.ThrowAway;

                    var spellDefinition = _spellsLookup.GetSpellDefinition(SpellTypes.Wall);
                    var spellTier = spellDefinition.GetHighestAvailableTier(_commander);

                    // A single tile that cannot take a summon rejects the whole plan, so every
                    // reachable tile must be fillable.
                    if (_targetPoints.Any(tp => !_spellHandler.IsValidSummonTileTarget(tp, spellTier))) return UtilityCalculation.ThrowAway;

                    var spellAmountOfTargets = spellTier.AmountOfTargets;
                    // Example: 7 tiles with 3 targets per cast need ceil(7 / 3) = 3 casts.
                    var amountOfCastsNeeded = Mathf.CeilToInt((float)_targetPoints.Count / spellAmountOfTargets);
                    if (!_commander.EssenceWallet.CanAffordToCast(spellDefinition, amountOfCastsNeeded)) return UtilityCalculation.ThrowAway;

                    return AiSpellsProvider.FlairSpellScenarioCalculation;
                });
        }

        public override Async Execute()
        {
            var spellTier = _spellsLookup.GetSpellDefinition(SpellTypes.Wall).GetHighestAvailableTier(_commander);
            var targetsPerCast = spellTier.AmountOfTargets;
            var spellTargets = new List<Vector2Int>();
            // Each pass takes up to targetsPerCast tiles from the front of the list. This loop
            // empties _targetPoints, so Position reports null afterwards.
            while (_targetPoints.Count > 0)
            {
                spellTargets.Clear();
                for (int i = 0; i < targetsPerCast; i++)
                {
                    if (_targetPoints.Count > 0)
                    {
                        spellTargets.Add(_targetPoints[0]);
                        _targetPoints.RemoveAt(0);
                    }
                }

                // Example: with 3 targets per cast and 7 tiles, the last batch holds 1 tile and
                // gets 2 extra targets from nearby.
                var additionalTargetsRequired = GetAdditionalTargetsRequiredForCast(spellTargets, targetsPerCast, spellTier);
                spellTargets.AddRange(additionalTargetsRequired);
                _battleFacade.Commands.CastSpell(_commander.TeamId, SpellTypes.Wall, spellTargets);
            }

            return Async.MakePrecompleted();
        }

        /// <summary>
        /// Tops up a short batch with valid summon tiles found in circles around the batch's tiles,
        /// skipping tiles already in the batch. It returns as soon as the batch reaches
        /// targetsPerCast, and widens the radius by one on each pass until it does. A full batch
        /// returns nothing.
        /// </summary>
        private IEnumerable<Vector2Int> GetAdditionalTargetsRequiredForCast(List<Vector2Int> targets, int targetsPerCast, SpellTier spellTier)
        {
            if (targets.Count >= targetsPerCast) return Enumerable.Empty<Vector2Int>();

            var additionalTargets = new List<Vector2Int>();
            int searchRadius = 1;

            while (true)
            {
                foreach (var existingTarget in targets)
                {
                    var pointsInSearchRadius = _battleFacade.Level.PointsInCircle(existingTarget, searchRadius);

                    foreach (var possibleTarget in pointsInSearchRadius)
                    {
                        var possibleTargetVector2Int = possibleTarget.ToVector2Int();
                        if (targets.Contains(possibleTargetVector2Int)) continue;
                        if (!_spellHandler.IsValidSummonTileTarget(possibleTargetVector2Int, spellTier)) continue;

                        additionalTargets.Add(possibleTargetVector2Int);
                        if (targets.Count + additionalTargets.Count == targetsPerCast)
                        {
                            return additionalTargets;
                        }
                    }
                }

                searchRadius += 1;
            }
        }
        
        public override string Name => "Flair: We have ranged troops, enemy has single melee. Wall in with earth blocks.";
        public override int Sorting => 100;
        public override int TeamId => _commander.TeamId;
        /// <summary>
        /// Null before the tiles have been gathered and after Execute has used them all.
        /// </summary>
        public override Vector2Int? Position => _targetPoints != null && _targetPoints.Count > 0 ? _targetPoints[0] : null;
    }
}
