/*
 * Declares the battle map queries shared by battle code: which enemy troops and map entities a
 * troop can reach or strike, from its current square or from a chosen one. It also offers grid
 * helpers for neighbours, walkability, elevation, decoration, circles and lines, plus the map's
 * size and kind. It extends IMapLookup, so an implementer answers those lookups too. Most
 * targeting queries take an optional fakeFreshTurn flag that defaults to false, and the melee and
 * ranged reach queries also take a bonusMovement count that defaults to 0. Grid points are
 * Vector2Int in most members, but int2 in AreNeighbors and in the arrays returned by
 * PointsInCircle and PointsInLine.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common.Battle.Facade
{
    public interface ICommonBattleLevelFacade : IMapLookup
    {

        //Pathfinding
        IEnumerable<IBattleTroopState> AllAttackableEnemiesFromCurrentPosition(IBattleTroopState attacker, bool fakeFreshTurn = false);

        /// <summary>
        /// Counterpart of the current-position query with the attacker placed at attackPosition, so
        /// a square can be tested before a move.
        /// </summary>
        IEnumerable<IBattleTroopState> AllAttackableEnemiesFromPosition(IBattleTroopState attackingTroop, Vector2Int attackPosition, bool fakeFreshTurn = false);

        bool HasMeleeAttackableEnemiesAtCurrentPosition(IBattleTroopState troop);

        List<IBattleTroopState> AllAttackableEnemies(IBattleTroopState attacker, bool fakeFreshTurn = false);

        /// <summary>
        /// Reach and attack-range lists come in melee and ranged pairs, and only the reach variants
        /// accept bonusMovement.
        /// </summary>
        List<IBattleTroopState> AllEnemiesWithinMeleeReach(IBattleTroopState attacker, bool fakeFreshTurn = false, int bonusMovement = 0);

        List<IBattleTroopState> AllEnemiesWithinMeleeAttackRange(IBattleTroopState attacker, bool fakeFreshTurn = false);

        List<IBattleTroopState> AllEnemiesWithinRangedReach(IBattleTroopState attacker, bool fakeFreshTurn = false, int bonusMovement = 0);

        List<IBattleTroopState> AllEnemiesWithinRangedAttackRange(IBattleTroopState attacker, bool fakeFreshTurn = false);

        IEnumerable<IMapEntity> AllAttackableMapEntitiesFromCurrentPosition(IBattleTroopState attacker);

        IEnumerable<IMapEntity> AllAttackableMapEntities(IBattleTroopState attacker, bool fakeFreshTurn = false);

        IEnumerable<IMapEntity> AllMapEntitiesWithinMeleeReach(IBattleTroopState attacker, bool fakeFreshTurn = false);

        IEnumerable<IMapEntity> AllMapEntitiesWithinRangedReach(IBattleTroopState attacker, bool fakeFreshTurn = false);

        List<IBattleTroopState> AllTroopsInRange(IBattleTroopState troop, int range);

        IEnumerable<Fennelia.Pathfinding.PathNode> GetPathToFirstMeleeAttackPosition(IBattleTroopState troop, Vector2Int targetPosition);

        bool IsInAZoneOfControl(IBattleTroopState troop);

        bool AreNeighbors(int2 pointA, int2 pointB);

        bool AreTraversableNeighbors(Vector2Int pointA, Vector2Int pointB);

        bool IsWalkable(int teamId, Vector2Int point);

        byte GetElevation(Vector2Int position);

        int2[] PointsInCircle(Vector2Int from, float radius);

        int2[] PointsInLine(Vector2Int from, Vector2Int to);

        bool CanMeleeFromCurrentPosition(IBattleTroopState attacker, Vector2Int target);

        bool CanMeleeFromPosition(IBattleTroopState attacker, Vector2Int source, Vector2Int target);

        Vector2Int Opposite(Vector2Int source, Vector2Int target);

        /// <summary>
        /// This is a single settable Action, so assigning with = replaces any earlier handler while
        /// += chains another one.
        /// </summary>
        Action OnPathfinderCacheReady { get; set; }

        /// <summary>
        /// The battle map being played.
        /// </summary>
        MapFormat GetMap();

        /// <summary>
        /// Map size in tiles, as the map manager holds it.
        /// </summary>
        int Width { get; }
        int Height { get; }

        byte GetDecoration(Vector2Int position);

        /// <summary>
        /// The kind of battle map, e.g. whether it is a siege.
        /// </summary>
        LevelType MapType { get; }
    }
}
