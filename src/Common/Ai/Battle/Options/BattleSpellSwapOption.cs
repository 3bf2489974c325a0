/*
 * Plans Swap casts for the battle AI, always as two positions whose occupants trade places. The
 * must-cast path first tries a siege swap that moves an ally onto a raised enemy's tile. Otherwise
 * it falls back to the field swap that the normal path also uses: pull a threatening enemy back to
 * where a harmless enemy stands. The field swap is cast only when the threatening enemy's damage
 * beats the other's by a margin, 100 for must-cast and 50 for normal. All candidate pairs are
 * limited by the highest available tier's MaxTeleportRange.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellSwapOption : AbstractBattleCastSpellOption
    {
        public BattleSpellSwapOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }
        
        protected override SpellTypes SpellType => SpellTypes.Swap;

        /// <summary>
        /// This is the required lead in average damage × size of the front enemy over the back
        /// enemy; the must-cast path demands the larger margin.
        /// </summary>
        private const int MinDamageDiffForMustCast = 100;
        private const int MinDamageDiffForNormalCast = 50;
        
        // Wall and tower decoration types
        private const byte TowerDecoration = 6;
        private const byte WallDecoration = 7;
        
        // Scores for targeting tower and wall positions
        private const int TowerScore = 5;
        /// <summary>
        /// Siege scores rank tiles. A plain tile scores its elevation, but a wall decoration scores
        /// 4 and a tower scores 5 whatever the height. Decorations are read only above elevation 1.
        /// </summary>
        private const int WallScore = 4;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            targets = null;
            // Check for siege swapping (tower, wall)
            if (FindBestSiegeTargets(decisionInput, out var possibleCombatants))
            {
                // Siege targets come ordered ally first, then enemy, and they skip the
                // damage-margin test used below.
                targets = new[] {possibleCombatants[0].Position, possibleCombatants[1].Position};
                return true;
            }
            // Check for normal swapping (ranged to front, melee to back)
            if (!FindBestTargets(decisionInput, out possibleCombatants))
            {
                return false;
            }
            // Index 0 is the enemy that can already hit an ally, and index 1 is the enemy that
            // cannot.
            var inMeleeTroop = possibleCombatants[0];
            var inBackTroop = possibleCombatants[1];
            if (!AreTargetsWorthSwapping(inMeleeTroop, inBackTroop, MinDamageDiffForMustCast))
            {
                return false;
            }
            targets = new[] {inMeleeTroop.Position, inBackTroop.Position};
            return true;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            targets = null;
            if (!FindBestTargets(decisionInput, out var possibleCombatants))
            {
                return false;
            }
            var inMeleeTroop = possibleCombatants[0];
            var inBackTroop = possibleCombatants[1];
            // This is the same field swap as the must-cast path, but with the lower 50-point
            // margin and no siege attempt.
            if (!AreTargetsWorthSwapping(inMeleeTroop, inBackTroop, MinDamageDiffForNormalCast))
            {
                return false;
            }
            targets = new[] {inMeleeTroop.Position, inBackTroop.Position};

            return true;
        }

        private bool FindBestTargets(BattleDecisionInput decisionInput, out IBattleTroopState[] targets)
        {
            targets = null;
            // The distance between the two swapped tiles must not exceed this range.
            var maxSwapDistance = SpellDefinition.GetHighestAvailableTier(Commander).MaxTeleportRange;
            
            var enemiesInMeleeRange = new List<IBattleTroopState>();
            var enemiesNotInMeleeRange = new List<IBattleTroopState>();
            var allies = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId);

            // Splits enemies by whether any ally currently lies within their attack range, using
            // ranged range for ranged troops and melee range otherwise. Each enemy lands in
            // exactly one list.
            foreach (var enemy in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                var isWithinAttackReach = false;
                    
                foreach (var ally in allies)
                {
                    if (BattleFacade.Troops.GetIsWithinAttackRange(enemy, ally.Position, enemy.GetIsRanged() ? DamageType.Ranged : DamageType.Melee))
                    {
                        enemiesInMeleeRange.Add(enemy);
                        isWithinAttackReach = true;
                        break;
                    }
                }

                if (!isWithinAttackReach)
                {
                    enemiesNotInMeleeRange.Add(enemy);
                }
            }

            // Verify that there exist both melee troops and back troops to swap between
            if (!enemiesInMeleeRange.Any() || !enemiesNotInMeleeRange.Any())
            {
                return false;
            }
                
            // Find the strongest ranged enemy within melee attack area and weakest enemy with no melee troops in their attack area    
            var meleeCombatants = enemiesInMeleeRange.OrderByDescending(t => t.Stats.Damage.GetValue().average * t.Stats.Size);
            // Threatening enemies are tried strongest first and non-threatening ones weakest
            // first, by average damage × size. The first valid pair found is therefore the most
            // favourable in that order.
            var remoteCombatants = enemiesNotInMeleeRange.OrderBy(t => t.Stats.Damage.GetValue().average * t.Stats.Size);

            var inMeleeTroop = default(IBattleTroopState);
            var inBackTroop = default(IBattleTroopState);
            foreach (var inMeleeCombatant in meleeCombatants)
            {
                foreach (var backCombatant in remoteCombatants)
                {
                    if (BattleFacade.Level.Distance(inMeleeCombatant.Position, backCombatant.Position) <=
                        maxSwapDistance)
                    {
                        var positionAfterSwapping = backCombatant.Position;
                        var backCombatantIsWithinAttackRange = true;
                        foreach (var ally in allies)
                        {
                            // Tests the threatening enemy as if it stood on the back enemy's tile;
                            // the pair is rejected if from there it could still attack any ally.
                            if (!BattleFacade.Troops.GetIsWithinAttackRange(inMeleeCombatant, positionAfterSwapping, ally.Position, inMeleeCombatant.GetIsRanged() ? DamageType.Ranged : DamageType.Melee))
                            {
                                continue;
                            }
                            backCombatantIsWithinAttackRange = false;
                            break;
                        }

                        if (!backCombatantIsWithinAttackRange)
                        {
                            continue;
                        }
                        inMeleeTroop = inMeleeCombatant;
                        inBackTroop = backCombatant;
                        // The first acceptable back enemy ends the search for this front enemy,
                        // and the null check that follows then ends the outer loop too.
                        break;
                    }
                }

                if (inMeleeTroop != null)
                {
                    break;
                }
            }

            // Return used to find other strategies if current strategy fails
            if (inMeleeTroop == null)
            {
                return false;
            }
            
            targets = new[] { inMeleeTroop, inBackTroop };
            return true;
        }

        private bool AreTargetsWorthSwapping(IBattleTroopState firstTarget, IBattleTroopState secondTarget, int minDamageDiff)
        {
            // Damage is the average of the damage range times troop size, so an average of 12 with
            // 20 troops gives 240.
            var firstTargetDamage = firstTarget.Stats.Damage.GetValue().average * firstTarget.Stats.Size;
            var secondTargetDamage = secondTarget.Stats.Damage.GetValue().average * secondTarget.Stats.Size;

            // A swap is worth it only when the first target leads by at least the margin. For 300
            // against 220 with margin 100, 320 > 300, so there is no swap. Against 200 it gives
            // exactly 300 and passes.
            if (secondTargetDamage + minDamageDiff >
                firstTargetDamage)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the targets for siege type battles and included melee troops placed where walls or towers are
        /// </summary>
        private bool FindBestSiegeTargets(BattleDecisionInput decisionInput, out IBattleTroopState[] targets)
        {
            targets = null;
            // If not a siege type battle or not Attacker then return false
            if (!decisionInput.BattleFacade.Level.MapType.IsSiege())
            {
                return false;
            }
            // Only the attacking team uses siege swaps, and a low-aggression commander skips them
            // too.
            if (Commander.TeamId != decisionInput.BattleFacade.Teams.AttackingTeam.Id)
            {
                return false;
            }
                    
            // Check aggression level of commander
            if (Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).LowAggression)
            {
                return false;
            }

            var maxSwapDistance = SpellDefinition.GetHighestAvailableTier(Commander).MaxTeleportRange;
            
            var elevatedEnemies = new List<(IBattleTroopState, int)>();
            // Only enemies that are above ground are valid or ranged enemies
            foreach (var enemy in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                var elevation = BattleFacade.Level.GetElevation(enemy.Position);
                // Enemies at elevation 0 or below are never siege candidates.
                if (elevation <= 0)
                {
                    continue;
                }
                
                var hasTowerDecoration = false;
                var hasWallDecoration = false;
                    
                // Only check these cases when it's above ground level 1
                if (elevation > 1)
                {
                    var deco = BattleFacade.Level.GetDecoration(enemy.Position);
                    hasTowerDecoration = deco == TowerDecoration;
                    hasWallDecoration = deco == WallDecoration;
                }

                // An enemy at elevation 3 on a tower tile scores 5. One at elevation 1 scores 1,
                // because decorations are not read there.
                var score = !hasTowerDecoration ? (!hasWallDecoration ? elevation : WallScore) : TowerScore;
                elevatedEnemies.Add((enemy, score));

            }
                
            // Early return since no elevated enemies
            if (!elevatedEnemies.Any())
            {
                return false;
            }
                
            // Sort the elevations by most elevated first
            var orderedElevatedEnemies = elevatedEnemies.OrderByDescending(t => t.Item2);
            
            // Variables to keep track of the best combatants to use for swapping
            var bestAlly = default(IBattleTroopState);
            // Enemies are visited highest score first. For each enemy, the ally with the greatest
            // CalcDamageOfTroop wins. Since bestDamage starts at 0, an ally whose damage is 0 or
            // less is never picked.
            var bestElevatedEnemy = default(IBattleTroopState);
            var bestDamage = 0;
            foreach (var elevatedEnemyTuple in orderedElevatedEnemies)
            {
                foreach (var ally in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
                {
                    if (BattleFacade.Level.Distance(ally.Position, elevatedEnemyTuple.Item1.Position) > maxSwapDistance)
                    {
                        continue;
                    }

                    var allyElevation = BattleFacade.Level.GetElevation(ally.Position);
                    var hasTowerDecoration = false;
                    var hasWallDecoration = false;

                    if (allyElevation > 1)
                    {
                        var deco = BattleFacade.Level.GetDecoration(ally.Position);
                        hasTowerDecoration = deco == TowerDecoration;
                        hasWallDecoration = deco == WallDecoration;
                    }
                    
                    var allyScore = !hasTowerDecoration ? (!hasWallDecoration ? allyElevation : WallScore) : TowerScore;

                    // Skip if the ally score is higher than the candidate's score (Want to swap TO something lower not higher)
                    if (allyScore >= elevatedEnemyTuple.Item2)
                    {
                        continue;
                    }

                    // A one-step drop is skipped unless the enemy is on a tower. A wall enemy (4)
                    // with an ally at elevation 3 is skipped, but a tower enemy (5) with an ally
                    // on a wall (4) is kept.
                    if (elevatedEnemyTuple.Item2 != TowerScore && elevatedEnemyTuple.Item2 - allyScore == 1)
                    {
                        // Not worth using the swap ability on simple wall to ground swaps as combatants still move with gravity and remain in the same spot
                        continue;
                    }

                    var allyDamage = decisionInput.CalcDamageOfTroop(ally);
                    
                    // Ally is a better target to swap with
                    if (allyDamage > bestDamage)
                    {
                        bestAlly = ally;
                        bestElevatedEnemy = elevatedEnemyTuple.Item1;
                        bestDamage = allyDamage;
                    }
                }

                // Break early since this is an earlier match than later
                if (bestAlly != null)
                {
                    // Stops at the first enemy, in score order, that has any qualifying ally, even
                    // if a lower-scored enemy has a stronger ally in range.
                    break;
                }
            }

            if (bestAlly == null)
            {
                return false;
            }

            targets = new [] { bestAlly, bestElevatedEnemy };
            return true;
        }

        /// <summary>
        /// Swap is never reported as an extra good cast.
        /// </summary>
        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}
