/*
 * Answers questions a utility-style battle AI asks about the current fight. It covers room
 * membership through the region manager, troop value and damage totals, spell target and area
 * searches, spell damage after resistance, push lines, and damage expected along a movement path.
 * The container fills its dependencies through inject attributes. The knowledge-source side stores
 * the blackboard through Configure, and GetLongTermTargetData and GetAttackers read that
 * blackboard, so Configure has to run before either of them. Every spell helper reads the
 * commander's highest available tier of the spell, so the answers change as the commander gains
 * tiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Regions;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Bacterias;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    /// <summary>
    /// Holds no battle state of its own apart from Targets and the blackboard; everything else is
    /// read live from the injected facade, region manager and lookups on every call.
    /// </summary>
    public class BattleDecisionInput : IDisposable, IDecisionInput, IKnowledgeSource
    {
        /* game objects that could change over time */

        [Inject]
        public BattleTargetDecisionInput Targets { get; private set; }

        /* singleton instances */

        [Inject]
        public ICartographyConverter Converter { get; }

        [Inject]
        public ICommonBattleFacade BattleFacade { get; }

        [Inject]
        public IOverwatchTroopAbilityReactiveSystem OverwatchReactiveSystem { get; }

        [Inject]
        public IRegionManager<BattleRegionData> RegionManager { get; }

        [Inject]
        public IBacteriaLookup BacteriaLookup { get; }

        [Inject]
        public BattleAiDefines Defines { get; }

        /// <summary>
        /// Supplies the per-troop value used by every value sum, the most-valuable search and the
        /// ordering of allies that have acted.
        /// </summary>
        [Inject]
        private IFactionLookup _factionLookup;

        /// <summary>
        /// Multiplying a tile offset by this flips it left to right and keeps the vertical part,
        /// so (2, 1) becomes (-2, 1).
        /// </summary>
        private readonly Vector2Int _xInverter = new Vector2Int(-1, 1);

        /// <summary>
        /// Clears the target input and then drops the reference, so Targets cannot be used after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            Targets.Clear();
            Targets = null;
        }

        /// <summary>
        /// Two troops share a room when any region holding the first has the same Room.Id as any
        /// region holding the second. A troop held by no region therefore never shares a room. The
        /// check compares every pair, so its cost is the product of the two region counts.
        /// </summary>
        public bool IsInSameRoom(IBattleTroopState attackingTroop, IBattleTroopState target)
        {
            IEnumerable<IRegion<BattleRegionData>> attackerRegions = GetRegionsForTroop(attackingTroop);
            IEnumerable<IRegion<BattleRegionData>> targetRegions = GetRegionsForTroop(target);

            // check to see if the regions cross-reference
            foreach (var a in attackerRegions)
            {
                foreach (var t in targetRegions)
                {
                    if (a.Room.Id == t.Room.Id)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same pairwise room test as the troop overload, but finds the target's regions
        /// through their entity table instead of their troop table.
        /// </summary>
        public bool IsInSameRoom(IBattleTroopState attackingTroop, IMapEntity target)
        {
            IEnumerable<IRegion<BattleRegionData>> attackerRegions = GetRegionsForTroop(attackingTroop);
            IEnumerable<IRegion<BattleRegionData>> targetRegions = GetRegionsForMapEntity(target);

            // check to see if the regions cross-reference
            foreach (var a in attackerRegions)
            {
                foreach (var t in targetRegions)
                {
                    if (a.Room.Id == t.Room.Id)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every region on each call, so the cost grows with the region count. A troop can
        /// sit in several regions, and the result is a new list that is empty when no region holds
        /// the troop id.
        /// </summary>
        public IEnumerable<IRegion<BattleRegionData>> GetRegionsForTroop(IBattleTroopState troopState)
        {
            List<IRegion<BattleRegionData>> ret_val = new List<IRegion<BattleRegionData>>();
            foreach (IRegion<BattleRegionData> i in RegionManager.Data.All.Values)
            {
                if (i.Data.Troops.ContainsKey(troopState.Id))
                    ret_val.Add(i);
            }
            return ret_val;
        }

        /// <summary>
        /// Works like GetRegionsForTroop but matches on each region's entity table.
        /// </summary>
        public IEnumerable<IRegion<BattleRegionData>> GetRegionsForMapEntity(IMapEntity entity)
        {
            List<IRegion<BattleRegionData>> ret_val = new List<IRegion<BattleRegionData>>();
            foreach (IRegion<BattleRegionData> i in RegionManager.Data.All.Values)
            {
                if (i.Data.Entities.ContainsKey(entity.Id))
                    ret_val.Add(i);
            }
            return ret_val;
        }

        /// <summary>
        /// Returns the first blackboard selection whose attacker is this troop, or null when there
        /// is none; Blackboard must already be set through Configure.
        /// </summary>
        public SelectedTargetBlackboardObject GetLongTermTargetData(IBattleTroopState attacker)
        {
            return Blackboard.GetObjects<SelectedTargetBlackboardObject>().FirstOrDefault(bo => (bo.AttackingTroopId == attacker.Id)); 
        }

        public IBattleTroopState[] GetAttackers(IBattleTroopState target)
        {
            // Maps each blackboard selection aimed at this target to its attacking troop; two
            // selections from the same attacker put that troop in the array twice.
            return Blackboard.GetObjects<SelectedTargetBlackboardObject>().Where(bo => (bo.TargetTroopId == target.Id)).Select(bo => BattleFacade.Troops.Get(bo.AttackingTroopId)).ToArray();
        }

        public int GetTroopValue(IBattleTroopState troop)
        {
            return _factionLookup.GetTroopValue(troop.Reference);
        }

        public int GetAllyTroopValue(ICommanderState commander)
        {
            int totalTroopValue = 0;

            foreach (var troop in BattleFacade.Troops.GetAllAlliesOf(commander.TeamId))
            {
                totalTroopValue += GetTroopValue(troop);
            }

            return totalTroopValue;
        }

        public int GetEnemyTroopValue(ICommanderState commander)
        {
            int totalTroopValue = 0;

            foreach (var troop in BattleFacade.Troops.GetAllEnemiesOf(commander.TeamId))
            {
                totalTroopValue += GetTroopValue(troop);
            }

            return totalTroopValue;
        }

        /// <summary>
        /// Starts from a best value of 0 and needs a strictly higher value to switch. A troop worth
        /// 0 or less is never picked, an empty or all-zero input returns null, and ties keep the
        /// earlier troop; values 5, 8, 8 return the first 8.
        /// </summary>
        public IBattleTroopState GetMostValuableTroop(IEnumerable<IBattleTroopState> troops)
        {
            int topValue = 0;
            IBattleTroopState mostValuable = null;

            foreach (IBattleTroopState troop in troops)
            {
                int troopValue = _factionLookup.GetTroopValue(troop.Reference);
                if (troopValue > topValue)
                {
                    topValue = troopValue;
                    mostValuable = troop;
                }
            }

            return mostValuable;
        }

        /// <summary>
        /// Keeps allies for which the queue reports false for IsInRound in the current round, then
        /// sorts them from highest to lowest faction value.
        /// </summary>
        public List<IBattleTroopState> GetTroopsThatHasAlreadyGoneThisTurnOrderedByValue(ICommanderState commander)
        {
            return BattleFacade.Troops.GetAllAlliesOf(commander.TeamId)
                .Where(t => !BattleFacade.Queue.IsInRound(t.Id, BattleFacade.Queue.CurrentRound))
                .OrderByDescending(t => _factionLookup.GetTroopValue(t.Reference)).ToList();
        }

        /// <summary>
        /// Candidate centres are all points within the tier's circle radius of any enemy that can
        /// be hit by magic, and positionsChecked makes sure each point is scored once. The best
        /// centre hits the most troops that pass the criteria; on equal counts the lower summed
        /// distance to the hit troops wins. If centre A hits 3 with a distance sum of 4 and B hits
        /// 3 with a sum of 2, B replaces A. The method returns null when no centre reaches
        /// minNumberOfTargets.
        /// </summary>
        public int2? FindBestPositionWithoutFriendlyFire(ICommanderState commander, ISpellDefinition spellDefinition, int minNumberOfTargets, out List<IBattleTroopState> enemyTargets, Func<IBattleTroopState, bool> targetCriteria = null)
        {
            enemyTargets = null;

            int circleRadius = spellDefinition.GetHighestAvailableTier(commander).CircleRadius;

            // get a list of all enemies that can be targeted
            List<IBattleTroopState> potentialTargets = BattleFacade.Troops.GetAllEnemiesOf(commander.TeamId).Where(t => !t.IsImmuneToMagic()).ToList();

            // When there are fewer magic-vulnerable enemies than required, no centre can qualify,
            // so the search is skipped.
            if (potentialTargets.Count < minNumberOfTargets)
                return null;

            SpellTypes spellType = (SpellTypes)spellDefinition.Id;

            HashSet<int2> positionsChecked = new HashSet<int2>();
            int2? ret_val = null;

            // Both bests start at 0, so a centre with zero hits is never taken: 0 > 0 is false,
            // and no distance sum is below 0.
            int topNumOfTargets = 0;
            int topNumOfAdjacentTargets = 0;
            // go through each enemy and targetable location
            foreach (var enemy in potentialTargets)
            {
                foreach (var p in BattleFacade.Level.PointsInCircle(enemy.Position, circleRadius))
                {
                    if (positionsChecked.Contains(p))
                        continue;

                    positionsChecked.Add(p);

                    // For this spell, a point where an enabled and visible map entity stands for
                    // the commander's team is not a usable centre.
                    if (spellType == SpellTypes.BattleIntelligence)
                    {
                        IMapEntity mapEntity = BattleFacade.MapEntities.GetAt(commander.TeamId, p.ToVector2Int());
                        if (mapEntity != null && mapEntity.IsEnabled && mapEntity.IsVisibleInGame)
                            continue;
                    }

                    int numberOfTargets = NumOfHitEnemiesAtPosition(commander, p, circleRadius, out List<IBattleTroopState> hitEnemies, targetCriteria);
                    // The >= comparison lets a centre with an equal count through to the distance
                    // tie-break below; a strictly lower count stops here.
                    if (numberOfTargets >= minNumberOfTargets && numberOfTargets >= topNumOfTargets)
                    {
                        Vector2Int cast2i = p.ToVector2Int();

                        int numOfAdjacentTargets = 0;
                        foreach (var h in hitEnemies)
                        {
                            // This is a sum of tile distances from the centre to each hit troop,
                            // so a smaller total means a tighter cluster around the centre.
                            numOfAdjacentTargets += BattleFacade.Level.Distance(cast2i, h.Position);
                        }

                        // A higher count replaces the best even when its distances are larger; the
                        // distance test only matters when the counts are equal.
                        if (numberOfTargets > topNumOfTargets || numOfAdjacentTargets < topNumOfAdjacentTargets)
                        {
                            ret_val = p;
                            enemyTargets = hitEnemies;
                            topNumOfTargets = numberOfTargets;
                            topNumOfAdjacentTargets = numOfAdjacentTargets;
                        }
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Counts troops in the circle that are not immune to magic and that pass targetCriteria,
        /// when one is given. A non-immune troop of the commander's own team makes the whole centre
        /// score 0 at once, which is how friendly fire is excluded. Troops that fail the criteria
        /// are not counted but do not cancel the centre. On that early return, hitEnemies may
        /// already hold some troops. The lookup passes the current team's id, not the commander's.
        /// </summary>
        public int NumOfHitEnemiesAtPosition(ICommanderState commander, int2 center, int radius, out List<IBattleTroopState> hitEnemies, Func<IBattleTroopState, bool> targetCriteria = null)
        {
            int numOfHits = 0;
            hitEnemies = new List<IBattleTroopState>();

            foreach (var hex in BattleFacade.Level.PointsInCircle(center.ToVector2Int(), radius))
            {
                IBattleTroopState enemy = BattleFacade.Troops.GetAtPoint(BattleFacade.Teams.Current.Id, hex.ToVector2Int());
                if (enemy != null && !enemy.IsImmuneToMagic())
                {
                    if (enemy.TeamId == commander.TeamId)
                        return 0;

                    if (targetCriteria == null)
                    {
                        hitEnemies.Add(enemy);
                        numOfHits++;
                        continue;
                    }

                    if (targetCriteria(enemy))
                    {
                        hitEnemies.Add(enemy);
                        numOfHits++;
                        continue;
                    }
                }
            }
            return numOfHits;
        }

        /// <summary>
        /// Uses the same counting and own-team veto as the overload above, but builds no hit list.
        /// </summary>
        public int NumOfHitEnemiesAtPosition(ICommanderState commander, int2 center, int radius, Func<IBattleTroopState, bool> targetCriteria = null)
        {
            int numOfHits = 0;

            foreach (var hex in BattleFacade.Level.PointsInCircle(center.ToVector2Int(), radius))
            {
                IBattleTroopState enemy = BattleFacade.Troops.GetAtPoint(BattleFacade.Teams.Current.Id, hex.ToVector2Int());
                if (enemy != null && !enemy.IsImmuneToMagic())
                {
                    if (enemy.TeamId == commander.TeamId)
                        return 0;

                    if (targetCriteria == null)
                    {
                        numOfHits++;
                        continue;
                    }

                    if (targetCriteria(enemy))
                    {
                        numOfHits++;
                        continue;
                    }
                }
            }
            return numOfHits;
        }

        /// <summary>
        /// Checks the tiles at target plus each offset rather than a circle. A non-immune troop of
        /// the commander's team still makes the result 0. The offsets are expected to come from
        /// GetRelativeTargetTiles, so they are already mirrored for the defender.
        /// </summary>
        public int NumOfHitEnemiesAtPosition(ICommanderState commander, Vector2Int target,
            List<Vector2Int> relativeTargetTiles)
        {
            int numOfHits = 0;
            foreach (Vector2Int relativeTarget in relativeTargetTiles)
            {
                IBattleTroopState enemy =
                    BattleFacade.Troops.GetAtPoint(BattleFacade.Teams.Current.Id, target + relativeTarget);
                if (enemy != null && !enemy.IsImmuneToMagic())
                {
                    if (enemy.TeamId == commander.TeamId)
                        return 0;

                    numOfHits++;
                }
            }

            return numOfHits;
        }

        /// <summary>
        /// The tier's own list is returned as is for any commander other than the defender; the
        /// defender gets a new mirrored list. The comparison checks reference equality against the
        /// facade's defender.
        /// </summary>
        public List<Vector2Int> GetRelativeTargetTiles(ICommanderState castingCommander, ISpellDefinition spellDefinition)
        {
            List<Vector2Int> relativeTargetTiles = spellDefinition.GetHighestAvailableTier(castingCommander)
                .RelativeTargetTiles;
            // Tile offsets are kept in the attacker's facing, so for the defender they are
            // mirrored on x. The mirror keeps the y component.
            if (castingCommander != BattleFacade.Commanders.Defender)
                return relativeTargetTiles;
            return relativeTargetTiles.Select(v2i => v2i * _xInverter).ToList();
        }

        /// <summary>
        /// Adds AmountToAdd from the modifier entries of this bacteria type that match the
        /// requested modifier type and are additive. Entries of any other application type do not
        /// contribute.
        /// </summary>
        public int GetBacteriaModifierValue(ICommanderState commander, BacteriaTypes bacteriaType, BacteriaModifierType bacteriaModifierType)
        {
            int ret_val = 0;

            foreach (BacteriaModifierData d in BacteriaLookup.GetInformation(bacteriaType).ModifierData)
            {
                if (d.Type == bacteriaModifierType && d.ApplicationType == BacteriaModifierApplicationType.Additive)
                {
                    ret_val += d.AmountToAdd;
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Applies the same additive-only sum across every bacteria on the commander's highest tier
        /// of the spell.
        /// </summary>
        public int GetBacteriaModifierValue(ICommanderState commander, ISpellDefinition spellDefinition, BacteriaModifierType bacteriaModifierType)
        {
            int ret_val = 0;

            foreach (SpellBacteria b in spellDefinition.GetHighestAvailableTier(commander).Bacterias)
            {
                foreach (BacteriaModifierData d in BacteriaLookup.GetInformation(b.BacteriaType).ModifierData)
                {
                    if (d.Type == bacteriaModifierType && d.ApplicationType == BacteriaModifierApplicationType.Additive)
                    {
                        ret_val += d.AmountToAdd;
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// A single value is only defined when the tier carries exactly one bacteria. With zero or
        /// with several bacterias, the method logs a warning and falls back to 1. The value is read
        /// without caster information.
        /// </summary>
        public int GetCustomEffectValue(ICommanderState commander, ISpellDefinition spellDefinition)
        {
            List<SpellBacteria> bacterias = spellDefinition.GetHighestAvailableTier(commander).Bacterias;

            if (bacterias.Count == 0)
            {
                UnityEngine.Debug.LogWarning($"No bacterias found on tier {spellDefinition.GetHighestAvailableTier(commander).Tier} of spell {spellDefinition.NameKey}, can't return custom effect value");
                return 1;
            }
            if (bacterias.Count > 1)
            {
                UnityEngine.Debug.LogWarning($"Multiple bacterias found on tier {spellDefinition.GetHighestAvailableTier(commander).Tier} of spell {spellDefinition.NameKey}, can't return single custom effect value");
                return 1;
            }
            return BacteriaLookup.GetInformation(bacterias[0].BacteriaType).CustomEffectData.CustomEffectValue;
        }

        /// <summary>
        /// Passes the commander's level and spell damage power percent into the lookup so the
        /// returned effect data reflects that caster. Values from every bacteria whose custom
        /// effect matches effectType are added together, so the result is 0 when none match.
        /// </summary>
        public int GetCustomEffectValue(ICommanderState commander, ISpellDefinition spellDefinition, GenericBacteriaCustomEffect effectType)
        {
            int ret_val = 0;

            BacteriaCasterInformation info = new BacteriaCasterInformation
            {
                ScalingLevel = commander.Level,
                SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue(),
            };

            foreach (SpellBacteria b in spellDefinition.GetHighestAvailableTier(commander).Bacterias)
            {
                GenericBacteriaCustomEffectData data = BacteriaLookup.GetInformation(b.BacteriaType, info).CustomEffectData;
                if (data.CustomEffect == effectType)
                {
                    ret_val += data.CustomEffectValue;
                }
            }

            return ret_val;
        }

        /// <summary>
        /// The danger score is average damage times unit count; average 6 with size 10 scores 60.
        /// Starting from int.MinValue means the first troop is always taken, an empty input returns
        /// null, and ties keep the earlier troop.
        /// </summary>
        public IBattleTroopState FindMostDangerousTroop(IEnumerable<IBattleTroopState> troops)
        {
            IBattleTroopState mostDangerousTroop = null;
            int maxDamage = int.MinValue;

            foreach (var troop in troops)
            {
                int currentDamage = troop.Stats.Damage.GetValue().average * troop.Stats.Size;

                if (currentDamage > maxDamage)
                {
                    maxDamage = currentDamage;
                    mostDangerousTroop = troop;
                }
            }

            return mostDangerousTroop;
        }

        /// <summary>
        /// Mirrors FindMostDangerousTroop with int.MaxValue as the start, keeping the lowest
        /// average damage times unit count.
        /// </summary>
        public IBattleTroopState FindLeastDangerousTroop(IEnumerable<IBattleTroopState> troops)
        {
            IBattleTroopState leastDangerousTroop = null;
            int minDamage = int.MaxValue;

            foreach (var troop in troops)
            {
                int currentDamage = troop.Stats.Damage.GetValue().average * troop.Stats.Size;

                if (currentDamage < minDamage)
                {
                    minDamage = currentDamage;
                    leastDangerousTroop = troop;
                }
            }

            return leastDangerousTroop;
        }

        public int CalcTotalDamageOfTroops(IEnumerable<IBattleTroopState> troops)
        {
            int totalDamage = 0;

            foreach (var troop in troops)
                totalDamage += CalcDamageOfTroop(troop);

            return totalDamage;
        }

        public int CalcDamageOfTroop(IBattleTroopState troop)
        {
            return troop.Stats.Damage.GetValue().average * troop.Stats.Size;
        }

        /// <summary>
        /// Applies the target's resistance through DamageDone before asking BattleCalculator for
        /// the resulting size, and counts a size of 0 or less as a kill.
        /// </summary>
        public bool WillKill(IBattleTroopState target, int spellDamage)
        {
            var results = BattleCalculator.GenerateDamageResult(
                target.CurrentHealth, target.Stats.MaxHealth.GetValue(), target.Stats.Size, DamageDone(target, spellDamage)
            );

            return results.SizeAfter <= 0;
        }

        /// <summary>
        /// Treats resistance as a percentage of damage blocked. With 25 percent resistance, 40
        /// damage becomes 40 × 0.75 = 30. Negative resistance raises the damage above the input.
        /// Mathf.RoundToInt sends exact halves to the even integer, so 5 × 0.5 = 2.5 rounds to 2.
        /// </summary>
        public int DamageDone(IBattleTroopState target, int spellDamage)
        {
            const float CURVE_AMOUNT = 0.01f;
            float cannotDamageAmount = target.Stats.SpellDamageResistancePercent.GetValue() * CURVE_AMOUNT;

            float diminish = 1 - cannotDamageAmount;

            int spellDamageDone = Mathf.RoundToInt(spellDamage * diminish);

            return spellDamageDone;
        }

        /// <summary>
        /// Uses the same resistance formula for each ally and adds the results, as if the spell hit
        /// the commander's whole side.
        /// </summary>
        public int AllyDamageDone(ICommanderState commander, int spellDamage)
        {
            int ret_val = 0;

            foreach (IBattleTroopState ally in BattleFacade.Troops.GetAllAlliesOf(commander.TeamId))
            {
                ret_val += Mathf.RoundToInt(spellDamage * (1 - (ally.Stats.SpellDamageResistancePercent.GetValue() * 0.01f)));
            }

            return ret_val;
        }

        /// <summary>
        /// Adds up the resisted damage for every enemy of the commander's team, as if each one were
        /// hit.
        /// </summary>
        public int EnemyDamageDone(ICommanderState commander, int spellDamage)
        {
            int ret_val = 0;

            foreach (IBattleTroopState enemy in BattleFacade.Troops.GetAllEnemiesOf(commander.TeamId))
            {
                ret_val += Mathf.RoundToInt(spellDamage * (1 - (enemy.Stats.SpellDamageResistancePercent.GetValue() * 0.01f)));
            }

            return ret_val;
        }

        /// <summary>
        /// The health left counts the current top unit plus full health for every other unit. For
        /// size 3, max health 10 and current health 4, that is 4 + 20 = 24, so 30 damage after
        /// resistance wastes 6.
        /// </summary>
        public int DamageWasted(IBattleTroopState target, int spellDamage)
        {
            int damageDone = DamageDone(target, spellDamage);
            int healthLeftOver = target.CurrentHealth + ((target.Stats.Size - 1) * target.Stats.MaxHealth.GetValue());
            return Math.Max(damageDone - healthLeftOver, 0);
        }

        /// <summary>
        /// Steps one tile at a time along x and stops at the first tile that is not walkable for
        /// the troop's team or cannot be reached from the previous tile's elevation. The tiles come
        /// back in push order, and there are at most maxTilesToPush of them; a limit of zero or
        /// less gives an empty list.
        /// </summary>
        public List<Vector2Int> CalcTilesToPush(IBattleTroopState troop, int maxTilesToPush)
        {
            List<Vector2Int> tilesPushed = new List<Vector2Int>();

            // Attacker is on right, pushing should be towards the left and vice versa
            bool teamIsAttacking = (troop.TeamId == BattleFacade.Teams.AttackingTeam.Id);

            Vector2Int pushDirection = new Vector2Int(teamIsAttacking ? -1 : 1, 0);
            Vector2Int lastStandingPosition = troop.Position;
            while (maxTilesToPush > 0)
            {
                Vector2Int tryToPushTo = lastStandingPosition + pushDirection;
                if (!BattleFacade.Level.IsWalkable(troop.TeamId, tryToPushTo))
                    break;
                if (!BattleFacade.Level.IsTraversableElevation(lastStandingPosition, tryToPushTo))
                    break;

                tilesPushed.Add(tryToPushTo);
                lastStandingPosition = tryToPushTo;
                maxTilesToPush--;
            }
            return tilesPushed;
        }

        /// <summary>
        /// Fails only when no enemy has a value above 0. Otherwise the chosen troop's position
        /// fills every target slot of the spell.
        /// </summary>
        public bool FindMostValuableEnemyTarget(ICommanderState commander, ISpellDefinition spellDefinition, out Vector2Int[] targets)
        {
            IBattleTroopState target = GetMostValuableTroop(BattleFacade.Troops.GetAllEnemiesOf(commander.TeamId));
            if (target == null)
            {
                targets = null;
                return false;
            }

            return FinishFindTargets(commander, spellDefinition, target, out targets);
        }

        public int AmountOfTargets(ICommanderState commander, ISpellDefinition spellDefinition)
        {
            return spellDefinition.GetHighestAvailableTier(commander).AmountOfTargets;
        }
        public int MaxTeleportRange(ICommanderState commander, ISpellDefinition spellDefinition)
        {
            return spellDefinition.GetHighestAvailableTier(commander).MaxTeleportRange;
        }
        /// <summary>
        /// Pads the list by repeating its first troop until it reaches the tier's target count;
        /// with a count of 3, [A] becomes [A, A, A]. This changes the caller's list. A target count
        /// of zero or less gives an empty array while still returning true.
        /// </summary>
        public bool FinishFindTargetsFromOrderedList(ICommanderState commander, ISpellDefinition spellDefinition, List<IBattleTroopState> troops, out Vector2Int[] targets)
        {
            if (troops.Count == 0)
            {
                targets = null;
                return false;
            }

            int amtOfTargets = AmountOfTargets(commander, spellDefinition);
            while (troops.Count < amtOfTargets)
            {
                troops.Add(troops[0]);
            }

            targets = troops.Take(amtOfTargets).Select(t => t.Position).ToArray();
            return true;
        }

        public bool FinishFindTargets(ICommanderState commander, ISpellDefinition spellDefinition, IBattleTroopState troop, out Vector2Int[] targets)
        {
            return FinishFindTargetsFromOrderedList(commander, spellDefinition, new List<IBattleTroopState> { troop }, out targets);
        }

        /// <summary>
        /// Turns each path node's point into a tile position and defers to the list overload.
        /// </summary>
        public int CalcDamageFromEnemiesOnPath(IBattleTroopState troop, PathNode[] path)
        {
            List<Vector2Int> points = new List<Vector2Int>(path.Length);
            for (int i = 0; i < path.Length; i++)
            {
                points.Add(path[i].point.ToVector2Int());
            }

            return CalcDamageFromEnemiesOnPath(troop, points);
        }
        /// <summary>
        /// For every path tile except the last, each enemy that exerts zone of control on the troop
        /// there adds the average of its melee attack preview. The start tile is included and the
        /// destination is not. An enemy adds damage once for each tile where it exerts control.
        /// </summary>
        public int CalcDamageFromEnemiesOnPath(IBattleTroopState troop, List<Vector2Int> path)
        {
            int damage = 0;
            IEnumerable<IBattleTroopState> enemies = BattleFacade.Troops.GetAllEnemiesOf(troop.TeamId);
            for(int i = 0; i < path.Count - 1; i++)
            {
                foreach(var enemy in enemies)
                {
                    if (ZoneOfControlTriggerSystem.ExertsZoneOfControl(troop, enemy, path[i], BattleFacade.Level))
                    {
                        AttackPreview attackPreview = BattleFacade.Troops.GetAttackPreview(enemy, troop, DamageType.Melee);
                        damage += attackPreview.DamageRange.average;
                    }
                }
            }
            return damage;
        }
        public int CalcDamageFromMapEntitiesOnPath(IBattleTroopState troop, PathNode[] path)
        {
            List<Vector2Int> points = new List<Vector2Int>(path.Length);
            for (int i = 0; i < path.Length; i++)
            {
                points.Add(path[i].point.ToVector2Int());
            }

            return CalcDamageFromMapEntitiesOnPath(troop, points);
        }

        /// <summary>
        /// Starts at index 1, so the starting tile is skipped and the destination counts. Damage
        /// effects add their value scaled to the caster. KillAmount effects multiply the scaled
        /// value by the troop's max health, so each unit is counted as full health. Any other
        /// effect adds nothing.
        /// </summary>
        public int CalcDamageFromMapEntitiesOnPath(IBattleTroopState troop, List<Vector2Int> path)
        {
            int damage = 0;
            for(int pathPosition = 1; pathPosition < path.Count; pathPosition++)
            {
                foreach((BacteriaReference bacteriaReference, _, BacteriaInformation bacteriaInformation) in
                    BattleFacade.MapEntities.GetDangerousAuraMapEntityEffects(path[pathPosition]))
                {
                    switch (bacteriaInformation.CustomEffectData.CustomEffect)
                    {
                        case GenericBacteriaCustomEffect.Damage:
                            damage += bacteriaInformation.CustomEffectData.GetScaledCustomEffectValue(bacteriaReference.CasterInformation);
                            break;
                        case GenericBacteriaCustomEffect.KillAmount:
                            damage += (bacteriaInformation.CustomEffectData.GetScaledCustomEffectValue(bacteriaReference.CasterInformation) * troop.Stats.MaxHealth.GetValue());
                            break;
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// The commander is treated as lost once the enemy's total troop value is at least four
        /// times its own; 100 against 400 gives exactly 4 and counts. With an allied value of 0,
        /// float division gives infinity when the enemy has any value, which counts as lost, and
        /// NaN when both are 0, which does not.
        /// </summary>
        public bool HasLost(ICommanderState commander)
        {
            int allyTroopValue = GetAllyTroopValue(commander);
            int enemyTroopValue = GetEnemyTroopValue(commander);
            float ratio = enemyTroopValue / (float)allyTroopValue;

            if (ratio >= 4) // enemies worth 4 times better
                return true;

            return false;
        }

        /* IKnowledgeSource */
        public IBlackboard Blackboard { get; set; }
        /// <summary>
        /// The source reports itself as enabled for its whole lifetime.
        /// </summary>
        public bool IsEnabled { get; } = true;

        /// <summary>
        /// Stores the blackboard that the long-term target and attacker lookups read.
        /// </summary>
        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }
    }
}
