/*
 * Decides whether and where the AI casts ArcanePush, then plans ProtectiveMines casts around the
 * push. The aggression object for the commander's team on the blackboard gates both cast paths.
 * Each path then calls FindBestTarget, which scores every enemy by the allied value it threatens
 * that a push would carry out of its reach, using WillKillTroop and IsVeryDangerous to decide
 * which threats count. PreExecute then spends a copy of the commander's essence to see how many
 * mine casts fit after the push. It mines the tiles the target will cross and tops up short casts
 * with CalcExtraTilesToPlaceMinesOn.
 */
using SongsOfConquest.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Battle;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Bacterias;
using ISpellDefinition = SongsOfConquest.Common.Spells.ISpellDefinition;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellArcanePushOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// Limits on other enemies able to kill the same ally: above one, the ally is ignored on
        /// the must-cast path, and above two, it adds no value on either path.
        /// </summary>
        private const int MaxOtherEnemiesThatCanKillTroopForMustCast = 1;
        private const int MaxOtherEnemiesThatCanKillTroop = 2;
        /// <summary>
        /// Damage at or above which an enemy's threats count even when it could not kill the ally
        /// outright.
        /// </summary>
        private const int VeryDangerousDamage = 120;

        public BattleSpellArcanePushOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.ArcanePush;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            // Must-cast is only considered when the commander's team has low aggression.
            if (!Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).LowAggression)
            {
                return false;
            }

            var troop = FindBestTarget(decisionInput, true);
            if (troop == null)
            {
                return false;
            }

            targets = new[] { troop.Position };
            return true;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            // Normal casts are ruled out for the aggressor team.
            if (Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).IsAggressor)
            {
                return false;
            }

            var troop = FindBestTarget(decisionInput, false);
            if (troop == null)
            {
                return false;
            }

            targets = new[] { troop.Position };
            return true;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).LowAggression;
        }

        /// <summary>
        /// Returns the best enemy troop, or null. An enemy is scored only if it can attack some
        /// ally and can be pushed at least one tile. Each threatened ally counts if the enemy is
        /// very dangerous or would kill it, and the push would leave it out of reach. The ally's
        /// value is divided by one plus the other enemies that could also kill it. The sum is
        /// doubled when the enemy still acts this round.
        /// </summary>
        private IBattleTroopState FindBestTarget(BattleDecisionInput decisionInput, bool isForMustCast)
        {
            var allEnemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            if (!allEnemies.Any())
            {
                return null;
            }

            var bestValue = int.MinValue;
            var bestTilesPushed = int.MinValue;
            IBattleTroopState result = null;
            // CalcTilesToPush turns this distance into the tiles the troop could be moved through;
            // a count of zero skips the troop.
            var pushDistance = decisionInput.GetCustomEffectValue(Commander, SpellDefinition);

            foreach (var troop in allEnemies)
            {
                var adjacentTroops = BattleFacade.Level.AllAttackableEnemies(troop);
                if (!adjacentTroops.Any())
                {
                    continue;
                }

                var possibleTilesToBePushed = decisionInput.CalcTilesToPush(troop, pushDistance).Count;
                if (possibleTilesToBePushed == 0)
                {
                    continue;
                }

                // True when the queue still has this enemy in the current round; it doubles the
                // score below, and it makes other enemies count only if they also act this round.
                var target = BattleFacade.Queue.IsInRound(troop.Id, BattleFacade.Queue.CurrentRound);
                // Reach for the out-of-range test: a ranged troop's maximum ranged range, or for
                // melee, its movement plus its maximum melee range.
                var attackRange = BattleTroopStateExtensions.GetIsRanged(troop) ? troop.Stats.RangedAttack.Range.GetValue().max : troop.Stats.Movement.GetValue() + troop.Stats.MeleeAttack.Range.GetValue().max;
                var isVeryDangerous = IsVeryDangerous(decisionInput, troop);
                var totalTroopValue = 0;
                foreach (var adjacentTroop in adjacentTroops)
                {
                    if (!isVeryDangerous && !WillKillTroop(troop, adjacentTroop))
                    {
                        continue;
                    }

                    var path = ((IMapLookup)BattleFacade.Level).PointsInPath(troop, troop.Position, adjacentTroop.Position, BattlePathType.Default, null);
                    // Example: a path of 5 points, 2 pushed tiles and reach 4 give 3 + 2 = 5 > 4,
                    // so the ally counts; a reach of 5 would skip it. An invalid path also skips
                    // the ally.
                    if (!path.GetIsValid() || ((path.Length - 2) + possibleTilesToBePushed) <= attackRange)
                    {
                        continue;
                    }

                    var otherCanKillMeCount = 0;
                    foreach (var otherTroop in allEnemies)
                    {
                        if (otherTroop == troop)
                        {
                            continue;
                        }

                        var otherCanTarget = BattleFacade.Queue.IsInRound(otherTroop.Id, BattleFacade.Queue.CurrentRound);
                        if (target && !otherCanTarget)
                        {
                            continue;
                        }

                        var attackableEnemies = BattleFacade.Level.AllAttackableEnemies(otherTroop);
                        if (!attackableEnemies.Contains(adjacentTroop))
                        {
                            continue;
                        }

                        if (!WillKillTroop(otherTroop, adjacentTroop))
                        {
                            continue;
                        }

                        otherCanKillMeCount++;
                        // Counting stops once the count passes the normal limit, as any higher
                        // count is handled the same.
                        if (otherCanKillMeCount > MaxOtherEnemiesThatCanKillTroop)
                        {
                            break;
                        }
                    }

                    // It doesn't make sense using this spell on a troop that will be killed by other enemies
                    if (isForMustCast && otherCanKillMeCount > MaxOtherEnemiesThatCanKillTroopForMustCast)
                    {
                        continue;
                    }

                    // Example: an ally worth 900 with two other killers adds 900 / 3 = 300; with
                    // three or more, it adds nothing.
                    if (otherCanKillMeCount <= MaxOtherEnemiesThatCanKillTroop)
                    {
                        var troopValue = (int)(decisionInput.GetTroopValue(adjacentTroop) / (1f + otherCanKillMeCount));
                        totalTroopValue += troopValue;
                    }
                }
                if (totalTroopValue <= 0)
                {
                    continue;
                }

                if (target)
                {
                    totalTroopValue *= 2;
                }

                if (totalTroopValue < bestValue)
                {
                    continue;
                }

                // Equal scores keep the earlier enemy unless this one is pushed across more tiles.
                if (totalTroopValue == bestValue && possibleTilesToBePushed <= bestTilesPushed)
                {
                    continue;
                }

                bestValue = totalTroopValue;
                bestTilesPushed = possibleTilesToBePushed;
                result = troop;
            }

            return result;
        }

        /// <summary>
        /// Estimates whether one attack wipes out the defender. If the attack is melee, or the
        /// troops are adjacent, and the defender has Retaliate, the attacker's size is first cut by
        /// the average kills of a melee counter. An attacker left at zero or less kills nothing.
        /// Otherwise, the best case of the preview's kill range at the reduced size must reach the
        /// defender's size.
        /// </summary>
        private bool WillKillTroop(IBattleTroopState attackingTroop, IBattleTroopState defendingTroop)
        {
            var attackerSize = attackingTroop.Stats.Size;
            var defenderSize = defendingTroop.Stats.Size;
            var isRangedAttack = BattleTroopStateExtensions.GetIsRanged(attackingTroop);

            // Do a check for meleeing back if possible - which is sometimes the case for rangers when they get attacked
            if (!isRangedAttack || BattleFacade.Level.Distance(attackingTroop.Position, defendingTroop.Position) <= 1)
            {
                if (defendingTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.Retaliate))
                {
                    var attackPreview = BattleFacade.Troops.GetAttackPreview(defendingTroop, attackingTroop, DamageType.Melee);
                    attackerSize -= attackPreview.KillRange.average;
                }
            }

            if (attackerSize <= 0)
            {
                return false;
            }

            var neededDamageType = isRangedAttack ? DamageType.Ranged : DamageType.Melee;
            var preview = BattleFacade.Troops.GetAttackPreview(attackingTroop, defendingTroop, neededDamageType, attackerSize, defenderSize);
            defenderSize -= preview.KillRange.max;

            return defenderSize <= 0;
        }

        private bool IsVeryDangerous(BattleDecisionInput decisionInput, IBattleTroopState attackingTroop)
        {            
            return decisionInput.CalcDamageOfTroop(attackingTroop) >= VeryDangerousDamage;
        }

        /// <summary>
        /// Issues ProtectiveMines casts on the push path before the push. It returns without
        /// casting if no troop is found at the target, if the path is shorter than one mine cast's
        /// tile count, or if essence cannot pay for the push plus one mine cast.
        /// </summary>
        protected override void PreExecute()
        {
            var targetTroop = BattleFacade.Troops.GetAtPoint(Commander.TeamId, TargetPositions[0]);
            if (targetTroop == null)
            {
                return;
            }
            
            var placeMinesSpell = SpellsLookup.GetSpellDefinition(SpellTypes.ProtectiveMines);
            var targetPositionsForMines = DecisionInput.AmountOfTargets(Commander, placeMinesSpell);

            var arcanePushSpell = SpellsLookup.GetSpellDefinition(SpellTypes.ArcanePush);
            var pushDistance = DecisionInput.GetCustomEffectValue(Commander, arcanePushSpell);
            var possibleTilesToBePushed = DecisionInput.CalcTilesToPush(targetTroop, pushDistance);
            if (possibleTilesToBePushed.Count < targetPositionsForMines)
            {
                return;
            }

            // Costs are deducted from this copy to test affordability; this method never reduces
            // the commander's own wallet.
            var copyEssenceWallet = new EssenceWallet(false);
            copyEssenceWallet.Add(EssenceType.Order, Commander.EssenceWallet.Amount(EssenceType.Order));
            copyEssenceWallet.Add(EssenceType.Creation, Commander.EssenceWallet.Amount(EssenceType.Creation));
            copyEssenceWallet.Add(EssenceType.Chaos, Commander.EssenceWallet.Amount(EssenceType.Chaos));
            copyEssenceWallet.Add(EssenceType.Arcana, Commander.EssenceWallet.Amount(EssenceType.Arcana));
            copyEssenceWallet.Add(EssenceType.Destruction, Commander.EssenceWallet.Amount(EssenceType.Destruction));

            if (!arcanePushSpell.Cost.All(sce => copyEssenceWallet.Amount(sce.Type) >= sce.Amount))
            {
                return;
            }
            // The push's cost is reserved first, so mine casts only use what remains.
            arcanePushSpell.Cost.ForEach(sce => copyEssenceWallet.Reduce(sce.Type, sce.Amount));

            // Mathf.Round rounds halves to even: 5 tiles at 2 per cast gives 2.5 and 2 casts,
            // while 7 tiles gives 3.5 and 4 casts, leaving the last cast one tile short.
            var maxCastCount = (int)Mathf.Round(possibleTilesToBePushed.Count / (float)targetPositionsForMines);
            var castCount = 0;
            for (var i = 0; i < maxCastCount; i++)
            {
                // Each affordable cast deducts its cost from the copy; the loop stops at the first
                // cast that cannot be paid.
                if (!placeMinesSpell.Cost.All(sce => copyEssenceWallet.Amount(sce.Type) >= sce.Amount))
                {
                    break;
                }
                placeMinesSpell.Cost.ForEach(sce => copyEssenceWallet.Reduce(sce.Type, sce.Amount));
                castCount++;
            }
            if (castCount == 0)
            {
                return;
            }

            for (var i = 0; i<castCount; i++)
            {
                // Pick first X tiles from list
                var takeTilesCount = Math.Min(targetPositionsForMines, possibleTilesToBePushed.Count);
                var tilesToPlaceMinesOn = possibleTilesToBePushed.Take(takeTilesCount).ToList();
                possibleTilesToBePushed.RemoveRange(0, takeTilesCount);

                // Do we have too few tiles so far?
                if (tilesToPlaceMinesOn.Count < targetPositionsForMines)
                {
                    var remainingTiles = targetPositionsForMines - tilesToPlaceMinesOn.Count;

                    // Fill up with tiles near the enemy that attacks us the most
                    var extraTiles = CalcExtraTilesToPlaceMinesOn(remainingTiles);
                    // Returning here stops the remaining casts, but casts issued in earlier
                    // iterations stay issued.
                    if (extraTiles.Count() < remainingTiles)
                    {
                        // None valid tiles near the enemy - abort!
                        return;
                    }
                    tilesToPlaceMinesOn.AddRange(extraTiles);
                }

                BattleFacade.Commands.CastSpell(Commander.TeamId, SpellTypes.ProtectiveMines, tilesToPlaceMinesOn);
            }            
        }

        /// <summary>
        /// Returns up to maxTiles tiles, one per enemy, taken one step along x from each enemy:
        /// toward -x when the commander's team attacks and +x otherwise. Enemies are visited from
        /// highest average damage times size. A tile is kept only if it is walkable for the
        /// commander's team and passes the elevation check from the enemy's tile, so fewer tiles
        /// than asked can come back.
        /// </summary>
        public List<Vector2Int> CalcExtraTilesToPlaceMinesOn(int maxTiles)
        {
            var tilesToPlaceMines = new List<Vector2Int>();

            var isAttacker = Commander.TeamId == BattleFacade.Teams.AttackingTeam.Id;
            var addVector = new Vector2Int(isAttacker ? -1 : 1, 0);

            var sortedTroops = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId)
                .OrderByDescending(t => t.Stats.Damage.GetValue().average * t.Stats.Size);

            foreach (var troop in sortedTroops.ToList())
            {
                var maybeTile = troop.Position + addVector;
                if (!BattleFacade.Level.IsWalkable(Commander.TeamId, maybeTile))
                {
                    continue;
                }

                if (!BattleFacade.Level.IsTraversableElevation(troop.Position, maybeTile))
                {
                    continue;
                }

                tilesToPlaceMines.Add(maybeTile);
                maxTiles--;

                if (maxTiles <= 0)
                {
                    break;
                }
            }

            return tilesToPlaceMines;
        }

        protected override bool CanSaveFor => true;
    }
}
