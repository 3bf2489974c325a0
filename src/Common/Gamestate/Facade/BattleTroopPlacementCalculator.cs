/*
 * Assigns troops on one battle side to spawn point indices on a battle map. The side's default and
 * defence spawn points become (point, index, elevation) tuples, with defence indices continuing
 * after the default ones, and defence points beyond the ballista count are moved into the default
 * pool. Melee and ranged troops then take points from that shared default list in an order set by
 * sorting both the list and the troop lists. There are separate rules for a defender on a siege
 * map, an attacker on a walled town siege, and every other battle. Ballistas take defence points
 * last. Each taken point is removed from its list, so no point is given out twice, and an
 * exception is thrown when a troop finds its list empty.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public static class BattleTroopPlacementCalculator
    {
        // NOTE without having these hardcoded, this gets way too complex for its value at this point
        private const byte TowerDecoration = 6;
        private const byte WallDecoration = 7;
        private const byte StairsDecoration = 8;

        public static BattleTroopPlacementDefinition[] GetCalculatedTroopPlacements(IObjectSerializer objectSerializer,
            IMapEntityManifestRetriever manifestRetriever,
            IEnumerable<ICommonTroopState> troops,
            MapFormat battleMap,
            bool isAttacker,
            TroopReference? ballistaTroopReference = null)
        {
            // Is -1 for the attacker and 1 for the defender, flipping the x comparisons in the
            // general case so the two sides fill their points from opposite ends.
            var farAwayInverter = (isAttacker ? -1 : 1);
            // The attacker always reads the LeftSpawn blueprint's points and the defender the
            // RightSpawn blueprint's points, here of the Default type.
            var spawnPoints = isAttacker ? battleMap.GetEntitySpawnPoints(objectSerializer, manifestRetriever.GetBattleBlueprint(BattleMapEntities.LeftSpawn), TroopSpawnPointType.Default) :
                battleMap.GetEntitySpawnPoints(objectSerializer, manifestRetriever.GetBattleBlueprint(BattleMapEntities.RightSpawn), TroopSpawnPointType.Default);

            // These are the same blueprints' Defence-type points, which the ballistas draw from at
            // the end.
            var defenceSpawnPoints = isAttacker ? battleMap.GetEntitySpawnPoints(objectSerializer, manifestRetriever.GetBattleBlueprint(BattleMapEntities.LeftSpawn), TroopSpawnPointType.Defence) :
                battleMap.GetEntitySpawnPoints(objectSerializer, manifestRetriever.GetBattleBlueprint(BattleMapEntities.RightSpawn), TroopSpawnPointType.Defence);

            // PART 1 filter ballista and gather spawns and sort
            List<ICommonTroopState> nonBallistaTroops;
            List<ICommonTroopState> ballistaList;
            // Every troop whose Reference equals the ballista reference goes to the ballista list,
            // so several such troops are all treated as ballistas.
            if (ballistaTroopReference.HasValue)
            {
                nonBallistaTroops = troops.Where(x => x.Reference != ballistaTroopReference.Value).ToList();
                ballistaList = troops.Except(nonBallistaTroops).ToList();
            }
            else
            {
                nonBallistaTroops = troops.ToList();
                ballistaList = new List<ICommonTroopState>();
            }

            // Default points get indices 0 to n-1 in the order the map returns them.
            var preppedDefaultSpawnPointData = PrepareSpawnpoints(battleMap, spawnPoints, 0);

            // Defence indices start after the default count, so SpawnpointId stays unique across
            // both lists; for example, 8 default and 2 defence points give the defence points
            // indices 8 and 9.
            var preppedDefenseSpawnPointData = PrepareSpawnpoints(battleMap, defenceSpawnPoints, preppedDefaultSpawnPointData.Count);

            // Moves surplus defence points, taken from the end, into the default pool so only one
            // point per ballista stays reserved. For example, 3 defence points and 1 ballista move
            // 2 points. When ballistas match or outnumber the defence points, the loop does not
            // run.
            for (var i = preppedDefenseSpawnPointData.Count() - ballistaList.Count(); i > 0; i--)
            {
                preppedDefaultSpawnPointData.Add(preppedDefenseSpawnPointData.Last());
                preppedDefenseSpawnPointData.RemoveAt(preppedDefenseSpawnPointData.Count() - 1);
            }

            var definitivePlacements = new List<BattleTroopPlacementDefinition>();

            // Takes whatever point is currently first, so the sort applied just before placing
            // ranged troops decides where they go.
            Action<ICommonTroopState> PlaceRangedTroop = (rangedTroop) =>
            {
                if (preppedDefaultSpawnPointData.Count > 0)
                {
                    var spawn = preppedDefaultSpawnPointData[0];
                    preppedDefaultSpawnPointData.RemoveAt(0);
                    definitivePlacements.Add(new BattleTroopPlacementDefinition
                    {
                        TroopId = rangedTroop.Id,
                        SpawnpointId = spawn.index
                    });
                }
                else
                    throw new Exception($"No spawn point was found for troop:{rangedTroop.Reference}");
            };

            // Scans the current order for the first point not on a tower or stairs decoration and
            // not on a wall above elevation 1. Points at elevation 0 always qualify.
            Action<ICommonTroopState> PlaceMeleeTroop = (meleeTroop) =>
            {
                if (preppedDefaultSpawnPointData.Count > 0)
                {
                    // NOTE we need to make sure the ranged always stand back :)

                    int pointer = 0;

                    for (var i = 0; i < preppedDefaultSpawnPointData.Count; i++)
                    {
                        var currentCheck = preppedDefaultSpawnPointData[i];

                        if (currentCheck.buildingLevel > 0)
                        {
                            // The decorations array uses the same map index as the elevation array
                            // read in PrepareSpawnpoints.
                            var decoID = battleMap.Contents.DecorationsArray[battleMap.PointToIndex(currentCheck.point)];

                            if (decoID == TowerDecoration || decoID == StairsDecoration
                                || (decoID == WallDecoration && currentCheck.buildingLevel > 1))
                            {
                                continue;
                            }
                        }

                        // If no point qualifies, pointer stays 0 and the melee troop still takes
                        // the first point.
                        pointer = i;
                        break;
                    }

                    var spawn = preppedDefaultSpawnPointData[pointer];
                    preppedDefaultSpawnPointData.RemoveAt(pointer);
                    definitivePlacements.Add(new BattleTroopPlacementDefinition
                    {
                        TroopId = meleeTroop.Id,
                        SpawnpointId = spawn.index
                    });
                }
                else
                    throw new Exception($"No spawn point was found for troop:{meleeTroop.Reference}");
            };

            // PART 2 place the attacker
            var attackerRangedList = nonBallistaTroops.Where(t => t.GetIsRanged()).ToList();
            // Despite the names, these lists hold this side's troops whichever side it is; a troop
            // for which neither GetIsRanged nor GetIsMelee holds gets no placement.
            var attackerMeleeList = nonBallistaTroops.Where(t => t.GetIsMelee()).ToList();

            var mapSize = Constants.Battle.DEFAULT_MAP_SIZE;
            // maxWidth mirrors x, so points with a lower x score higher in the siege-defence sort.
            var maxWidth = mapSize.x - 1;

            // Any siege level type sends the defender here, while the attacker branch below
            // matches only BattleTownSiege_Walls.
            if (!isAttacker &&
                battleMap.Metadata.Type.IsSiege())
            {
                // NOTE we must do a custom placement for sieges/defence with walls or the troops will be trapped in a massacre

                // NOTE first we put the rangeds 1 behind the back wall, with higher towers closer to the back
                preppedDefaultSpawnPointData.Sort((d1, d2) =>
                {
                    // Sorts by descending score of elevation + maxWidth - x, with ties going to
                    // the higher elevation. With maxWidth 19, a point at x=15 and elevation 2
                    // scores 6, and one at x=12 and elevation 0 scores 7, so the x=12 point is
                    // taken first.
                    var towerScore1 = d1.buildingLevel + maxWidth - d1.point.x;
                    var towerScore2 = d2.buildingLevel + maxWidth - d2.point.x;

                    var fullCompareResult = towerScore2.CompareTo(towerScore1);
                    return fullCompareResult != 0 ? fullCompareResult : d2.buildingLevel.CompareTo(d1.buildingLevel);
                });

                // Orders by Size times maximum damage, largest first, so the strongest ranged
                // troops take the top-scored points.
                void SortRangedAttackersByDamageAsc()
                {
                    attackerRangedList.Sort((t1, t2) => (t2.Stats.Size * t2.Stats.Damage.GetValue().max).CompareTo(t1.Stats.Size * t1.Stats.Damage.GetValue().max));
                }

                SortRangedAttackersByDamageAsc();
                // Ranged troops are placed before melee in this branch, so melee troops only get
                // the points left over.
                attackerRangedList.ForEach(rangedTroop => PlaceRangedTroop(rangedTroop));

                // NOTE secondly we put the melees in a line in front of the wall
                preppedDefaultSpawnPointData.Sort((d1, d2) =>
                {
                    // Descending maxWidth - x is simply ascending x.
                    return (maxWidth - d2.point.x).CompareTo(maxWidth - d1.point.x);
                });

                void SortMeleeAttackersByHealthDesc()
                {
                    // Orders the melee troops by initiative, highest first, whatever the function
                    // name says.
                    attackerMeleeList.Sort((t1, t2) => t2.Stats.Initiative.GetValue().CompareTo(t1.Stats.Initiative.GetValue()));
                }

                SortMeleeAttackersByHealthDesc();
                attackerMeleeList.ForEach(meleeTroop => PlaceMeleeTroop(meleeTroop));
            }
            else if (isAttacker &&
                battleMap.Metadata.Type == LevelType.BattleTownSiege_Walls)
            {
                // NOTE first we put the melees far ahead in a line straight ahead of their already positioned spawn
                preppedDefaultSpawnPointData.Sort((d1, d2) =>
                {
                    // Descending x: melee troops fill the highest-x points first.
                    return d2.point.x.CompareTo(d1.point.x);
                });

                void SortMeleeAttackersByHealthDesc()
                {
                    // Melee order here is Size times maximum damage, largest first.
                    attackerMeleeList.Sort((t1, t2) => (t2.Stats.Size * t2.Stats.Damage.GetValue().max).CompareTo(t1.Stats.Size * t1.Stats.Damage.GetValue().max));
                }

                SortMeleeAttackersByHealthDesc();
                attackerMeleeList.ForEach(meleeTroop => PlaceMeleeTroop(meleeTroop));

                // NOTE secondly we put the rangeds close to their already positioned spawn
                preppedDefaultSpawnPointData.Sort((d1, d2) =>
                {
                    // Score is elevation + x, taken in descending order with ties going to the
                    // higher elevation; for example, x=3 at elevation 1 (score 4) comes before x=2
                    // at elevation 1 (score 3).
                    var towerScore1 = d1.buildingLevel + d1.point.x;
                    var towerScore2 = d2.buildingLevel + d2.point.x;

                    var fullCompareResult = towerScore2.CompareTo(towerScore1);
                    return fullCompareResult != 0 ? fullCompareResult : d2.buildingLevel.CompareTo(d1.buildingLevel);
                });

                void SortRangedAttackersByDamageAsc()
                {
                    // Ascending Size times maximum damage: the weakest ranged troop takes the
                    // top-scored remaining point.
                    attackerRangedList.Sort((t1, t2) => (t1.Stats.Size * t1.Stats.Damage.GetValue().max).CompareTo(t2.Stats.Size * t2.Stats.Damage.GetValue().max));
                }

                SortRangedAttackersByDamageAsc();
                attackerRangedList.ForEach(rangedTroop => PlaceRangedTroop(rangedTroop));
            }
            else
            {
                // NOTE general
                preppedDefaultSpawnPointData.Sort((d1, d2) =>
                {
                    // For the attacker this is descending x, and for the defender ascending x;
                    // melee troops take from the front of this order.
                    return farAwayInverter * d1.point.x.CompareTo(d2.point.x);
                });

                void SortMeleeAttackersByHealthDesc()
                {
                    // Orders the melee troops by Size times maximum health, largest first.
                    attackerMeleeList.Sort((t1, t2) => (t2.Stats.Size * t2.Stats.MaxHealth.GetValue()).CompareTo(t1.Stats.Size * t1.Stats.MaxHealth.GetValue()));
                }

                SortMeleeAttackersByHealthDesc();
                attackerMeleeList.ForEach(meleeTroop => PlaceMeleeTroop(meleeTroop));

                preppedDefaultSpawnPointData.Sort((d1, d2) =>
                {
                    // Higher elevation goes first; on equal elevation, the x order is the reverse
                    // of the melee sort, so ranged troops take points from the other end.
                    var towerScore = d2.buildingLevel.CompareTo(d1.buildingLevel);

                    if (towerScore != 0)
                        return towerScore;
                    else
                        return farAwayInverter * d2.point.x.CompareTo(d1.point.x);
                });

                void SortRangedAttackersByDamageAsc()
                {
                    // Ascending Size times maximum damage, as in the attacker siege branch.
                    attackerRangedList.Sort((t1, t2) => (t1.Stats.Size * t1.Stats.Damage.GetValue().max).CompareTo(t2.Stats.Size * t2.Stats.Damage.GetValue().max));
                }

                SortRangedAttackersByDamageAsc();
                attackerRangedList.ForEach(rangedTroop => PlaceRangedTroop(rangedTroop));
            }

            // Ballistas run last and take defence points in list order; once the defence list is
            // empty, the next ballista throws.
            ballistaList.ForEach(ballistaTroop =>
            {
                if (preppedDefenseSpawnPointData.Count > 0)
                {
                    var spawn = preppedDefenseSpawnPointData[0];
                    preppedDefenseSpawnPointData.RemoveAt(0);
                    definitivePlacements.Add(new BattleTroopPlacementDefinition
                    {
                        TroopId = ballistaTroop.Id,
                        SpawnpointId = spawn.index
                    });
                }
                else
                    throw new Exception($"No spawn point was found for troop:{ballistaTroop.Reference}");
            });

            // The array holds placements in the order they were made, with ballistas at the end.
            return definitivePlacements.ToArray();
        }

        /// <summary>
        /// Pairs each spawn point with its list index plus indexOffset and the map elevation at
        /// that point, stored as buildingLevel.
        /// </summary>
        private static List<(Vector2Int point, int index, byte buildingLevel)> PrepareSpawnpoints(MapFormat battleMap, EntitySpawnPointsEntry[] spawnPoints, int indexOffset)
        {
            var targetList = new List<(Vector2Int point, int index, byte buildingLevel)>();

            for (var i = 0; i < spawnPoints.Length; i++)
            {
                var entry = spawnPoints[i];
                var index = battleMap.PointToIndex(entry.Point);
                var elevation = battleMap.Contents.ElevationsArray[index];

                targetList.Add((entry.Point, indexOffset + i, elevation));
            }

            return targetList;
        }
    }
}
