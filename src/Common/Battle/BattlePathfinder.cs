/*
 * Entry point for battle path queries: it picks a search context for the requested path type and
 * delegates to BattlePointsInPath for routes or BattlePointsWithinReach for reachable areas.
 * Default and Static types use shared preset contexts, while Custom requires a context supplied by
 * the caller. A request whose type and context don't match logs an error and returns an empty
 * array without searching.
 */
using System;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class BattlePathfinder : IBattlePathfinder
    {
        [Inject]
        private BattlePointsInPath _pointsInPath;
        [Inject]
        private BattlePointsWithinReach _pointsWithinReach;
        
        /// <summary>
        /// Gives callers a context to start from. Default and Static return CreateCopy of the
        /// presets, while any other type gets a freshly constructed context. Only a caller-supplied
        /// context is accepted with the Custom path type.
        /// </summary>
        public static BattlePathfinderContext CreateContext(BattlePathType pathType)
        {
            return pathType switch
            {
                BattlePathType.Default => DefaultPathfinderContext.CreateCopy(),
                BattlePathType.Static => StaticPathfinderContext.CreateCopy(),
                _ => new BattlePathfinderContext()
            };
        }

        /// <summary>
        /// Default rules: paths avoid zones of control and dangerous map entities but may still
        /// enter them, while cells holding troops or attackable map entities are forbidden.
        /// </summary>
        private static readonly BattlePathfinderContext DefaultPathfinderContext = new()
        {
            AvoidZoneOfControl = true,
            AvoidDangerousMapEntities = true,
            ForbidTroops = true,
            ForbidZoneOfControl = false,
            ForbidAttackableMapEntities = true,
            ForbidDangerousMapEntities = false,
        };
        
        /// <summary>
        /// Static rules: every avoid and forbid flag is off, so the search ignores troops, zones of
        /// control and map entities.
        /// </summary>
        private static readonly BattlePathfinderContext StaticPathfinderContext = new()
        {
            AvoidZoneOfControl = false,
            AvoidDangerousMapEntities = false,
            ForbidTroops = false,
            ForbidZoneOfControl = false,
            ForbidAttackableMapEntities = false,
            ForbidDangerousMapEntities = false,
        };
        
        public PathNode[] PointsInPath(int teamId, Vector2Int from, Vector2Int to, BattlePathType pathType, BattlePathfinderContext context = null)
        {
            if (!ValidatePathTypeAndContext(pathType, context))
            {
                return Array.Empty<PathNode>();
            }

            // This overload has no troop, so null goes to the searcher and only the team id is
            // used.
            return _pointsInPath.PointsInPath(null, teamId, from, to, SelectContext(pathType, context));
        }

        public PathNode[] PointsInPath(IBattleTroopState troop, Vector2Int from, Vector2Int to, BattlePathType pathType, BattlePathfinderContext context = null)
        {
            if (!ValidatePathTypeAndContext(pathType, context))
            {
                return Array.Empty<PathNode>();
            }

            // The team comes from the troop, so troop must not be null here.
            return _pointsInPath.PointsInPath(troop, troop.TeamId, from, to, SelectContext(pathType, context));
        }

        public PathNode[] PointsWithinReach(IBattleTroopState troop, Vector2Int point, int reach, BattlePathType pathType, BattlePathfinderContext context = null)
        {
            if (!ValidatePathTypeAndContext(pathType, context))
            {
                return Array.Empty<PathNode>();
            }

            // The team also comes from the troop here, so troop must not be null.
            return _pointsWithinReach.PointsWithinReach(troop, troop.TeamId, point, reach, SelectContext(pathType, context));
        }

        private bool ValidatePathTypeAndContext(BattlePathType pathType, BattlePathfinderContext context)
        {
            // Custom is the only type without a preset, so it cannot proceed without a context.
            if (pathType == BattlePathType.Custom && context == null)
            {
                Debug.LogError("Custom path request is missing a valid context object!");
                return false;
            }
            
            // A context passed with Default or Static would be ignored by SelectContext, so it is
            // rejected instead.
            if (pathType != BattlePathType.Custom && context != null)
            {
                Debug.LogError("Only custom path requests can have a context object!");
                return false;
            }

            return true;
        }
        
        private BattlePathfinderContext SelectContext(BattlePathType pathType, BattlePathfinderContext context)
        {
            // Reached only after validation, so the fallback branch returns a non-null caller
            // context for Custom.
            return pathType switch
            {
                BattlePathType.Default => DefaultPathfinderContext,
                BattlePathType.Static => StaticPathfinderContext,
                _ => context
            };
        }
    }
}
