/*
 * Answers battle targeting and movement questions on a hex grid by combining a coordinate
 * converter, two pathfinders, per-team pathfinder caches and the battle state's troop list. The
 * targeting queries walk every troop or map entity. Each one counts a target when it can be hit
 * from the attacker's current tile. Otherwise it asks the battle pathfinder for a path and scans
 * that path for the first tile that is affordable and in attack range. Tile data members pass
 * straight through: reads go through the IMap view of the map manager and writes through
 * IMapManager. ReplaceMap swaps the map, rebuilds the team caches at the new size and then raises
 * OnPathfinderCacheReady unless the call is silent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Pathfinding.Internal;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Battle;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// Implementing five map interfaces lets this object pass itself as `this` to BattleCalculator
    /// and ZoneOfControlTriggerSystem, so range checks use the same geometry and tiles as the
    /// queries here.
    /// </summary>
    public class CommonBattleLevelFacade : ICommonBattleLevelFacade, IMapLookup, IMapManager, IMap, IMapProvider
	{
		/// <summary>
		/// Source of the troop list, team list and Size; every targeting loop reads BattleTroops
		/// fresh on each call.
		/// </summary>
		protected IBattleState _battleState;
        private ICartographyConverter _converter;
        private IMapManager _mapManager;
        private IMapProvider _mapProvider;
        private IPathfinder _pathfinder;
        private IBattlePathfinder _battlePathfinder;
        private ICommonBattleMapEntityFacade _mapEntityFacade;
        private ICacheManager _cacheManager;
        private Vector2Int _mapSize;
        /// <summary>
        /// Raised at the end of a non-silent ReplaceMap, after the per-team caches have been
        /// rebuilt for the new map.
        /// </summary>
        public Action OnPathfinderCacheReady { get; set; }
        
        public CommonBattleLevelFacade(
            IBattleState battleState,
            IMapManager mapManager,
            IMapProvider mapProvider,
            ICartographyConverter converter,
            IPathfinder pathfinder,
            IBattlePathfinder battlePathfinder,
            ICommonBattleMapEntityFacade mapEntityFacade,
            ICacheManager cacheManager)
        {
            _battleState = battleState;
			_mapManager = mapManager;
            _mapProvider = mapProvider;
            _converter = converter;
            _pathfinder = pathfinder;
            _battlePathfinder = battlePathfinder;
            _mapEntityFacade = mapEntityFacade;
            _cacheManager = cacheManager;
        }

        /// <summary>
        /// Size is read from the battle state, while Width and Height below come from the map
        /// manager.
        /// </summary>
        public Vector2Int Size => _battleState.Size;

        /// <summary>
        /// Adjacent means a converter distance of exactly 1, so a point is never its own neighbour
        /// because its distance is 0.
        /// </summary>
        public bool AreNeighbors(int2 pointA, int2 pointB)
            => _converter.Distance(pointA, pointB) == 1;

        /// <summary>
        /// Both checks must pass: the tiles are adjacent and their elevations differ by at most one
        /// step.
        /// </summary>
        public bool AreTraversableNeighbors(Vector2Int pointA, Vector2Int pointB)
        {
            if (!AreNeighbors(pointA.ToInt2(), pointB.ToInt2()))
                return false;

            if (!IsTraversableElevation(pointA, pointB))
                return false;

            return true;
        }

        /// <summary>
        /// A point off the map is given infinite cost, so the team cache is never queried for it.
        /// On the map, a point is walkable when that team's cached travel cost is finite.
        /// </summary>
        public bool IsWalkable(int teamId, Vector2Int point)
            => !float.IsInfinity(IsPointWithinMap(point) ? _cacheManager.GetPathfinderCache(teamId).GetTravelCost(point) : float.PositiveInfinity);

        public bool IsPointWithinMap(Vector2Int point) => IsPointWithinMap(point.ToInt2());

        private bool IsPointWithinMap(int2 point) => _converter.IsWithinMap(point);
        
        /// <summary>
        /// The float reach is cast to int, which truncates, so a reach of 2.9 searches 2 tiles.
        /// </summary>
        public PathNode[] PointsWithinReach(
            [NotNull] IBattleTroopState troop, 
            Vector2Int point,
            float reach,
            BattlePathType pathType = BattlePathType.Default,
            BattlePathfinderContext context = null)
            => _battlePathfinder.PointsWithinReach(troop, point, (int) reach, pathType, context);

        /// <summary>
        /// Returns the path prefix up to and including the first node from which melee reaches the
        /// target. For a path [A,B,C,T] where melee first works from C at index 2, Take(3) yields
        /// A,B,C. The result is empty when the troop can already strike, when the path never
        /// reaches the target, or when an impassable node comes before any usable one.
        /// </summary>
        public IEnumerable<PathNode> GetPathToFirstMeleeAttackPosition(IBattleTroopState troop, Vector2Int targetPosition)
        {
            if (CanMeleeFromCurrentPosition(troop, targetPosition))
                return Array.Empty<PathNode>();
                
            var path = PointsInPath(troop, troop.Position, targetPosition);
            if (!path.ContainsPoint(targetPosition.ToInt2())) 
                return Array.Empty<PathNode>();

            for (int i = 0; i < path.Length; i++)
            {
                var p = path[i];
                // An infinite travel cost stops the scan: no node past an impassable one is
                // offered as an attack position.
                if (float.IsInfinity(p.travelCost))
                    return Array.Empty<PathNode>();

                if (CanMeleeFromPosition(troop, p.point.ToVector2Int(), targetPosition))
                    return path.Take(i + 1);
            }

            return Array.Empty<PathNode>();
        }

        /// <summary>
        /// Builds the whole reach set from `from` and searches it linearly for `to`.
        /// </summary>
        public bool IsPointWithinReach(
            IBattleTroopState troop, 
            Vector2Int from, 
            Vector2Int to, 
            float reach, 
            BattlePathType pathType = BattlePathType.Default,
            BattlePathfinderContext context = null)
        {
            // The equality test comes before the map test, so from == to returns true even for an
            // off-map point.
            if (from == to) return true;
            if (!IsPointWithinMap(from)) return false;
            
            var cached = PointsWithinReach(troop, from, reach, pathType, context);
            return cached.Any(x => math.all(x.point == to.ToInt2()));
        }

        /// <summary>
        /// Team-based overload: it plans for a team's movement rules rather than for one troop.
        /// </summary>
        public PathNode[] PointsInPath(int teamId, Vector2Int from, Vector2Int to, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext context = null)
            => _battlePathfinder.PointsInPath(teamId, from, to, pathType, context);
        
        public PathNode[] PointsInPath(IBattleTroopState troop, Vector2Int from, Vector2Int to, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext context = null)
            => _battlePathfinder.PointsInPath(troop, from, to, pathType, context);

        /// <summary>
        /// Batch requests go to the general pathfinder, not the battle one, and return one path per
        /// request.
        /// </summary>
        public List<IEnumerable<PathNode>> PointsInPath(int teamId, PathRequest[] requests)
            => _pathfinder.PointsInPath(teamId, requests);

        public DebugResult PointsInPathDebug(int teamId, int2 from, int2 to)
            => _pathfinder.PointsInPathDebug(teamId, from, to);

        /// <summary>
        /// Same circle as PointsInCircle, but returned through LINQ ToArray.
        /// </summary>
        public int2[] PointsWithinRange(Vector2Int point, float range) => _converter.PointsInCircle(point.ToInt2(), range).ToArray();

        public int2[] PointsInCircle(Vector2Int from, float radius)
            => _converter.PointsInCircle(from.ToInt2(), radius);
        
        public int2[] PointsInLine(Vector2Int from, Vector2Int to) => _converter.PointsInLine(from.ToInt2(), to.ToInt2());

        public int Distance(Vector2Int a, Vector2Int b) => _converter.Distance(a.ToInt2(), b.ToInt2());
        
        /// <summary>
        /// True when the troop can melee at all and at least one troop is both a valid melee target
        /// and within melee range of its current tile.
        /// </summary>
        public bool HasMeleeAttackableEnemiesAtCurrentPosition(IBattleTroopState troop)
            => troop.GetCanAttackMelee() && _battleState.BattleTroops.Any(t => troop.GetCanAttackOtherTroopMelee(t) && BattleCalculator.GetIsWithinRange(troop, t.Position, DamageType.Melee, this));

        /// <summary>
        /// The melee and ranged lists are joined with no deduplication, so a troop reachable both
        /// ways appears twice. The map-entity version uses DistinctBy instead.
        /// </summary>
        public List<IBattleTroopState> AllAttackableEnemies(IBattleTroopState attacker, bool fakeFreshTurn = false)
        {
            var enemiesWithinMeleeReach = AllEnemiesWithinMeleeReach(attacker, fakeFreshTurn);
            enemiesWithinMeleeReach.AddRange(AllEnemiesWithinRangedReach(attacker, fakeFreshTurn));
            return enemiesWithinMeleeReach;
        }
        
        public List<IBattleTroopState> AllEnemiesWithinMeleeReach(IBattleTroopState attacker, bool fakeFreshTurn = false, int bonusMovement = 0)
        {
            // Simulating a fresh turn only grants attacks when the Attacks stat is above zero;
            // this flag is passed into every capability check below.
            bool fakeHasAttacks = fakeFreshTurn && attacker.Stats.Attacks.GetValue() > 0;
            if (!attacker.GetCanAttackMelee(fakeHasAttacks))
                return new List<IBattleTroopState>(0);

            // Movement budget: the full Movement stat on a simulated fresh turn, otherwise
            // MovesLeft, plus bonusMovement. For example, Movement 4 with bonus 2 gives 6.
            int moves = bonusMovement + (fakeFreshTurn ? attacker.Stats.Movement.GetValue() : attacker.MovesLeft);
        
            var toAttack = new List<IBattleTroopState>();
            for (int i = 0; i < _battleState.BattleTroops.Count; i++)
            {
                var d = _battleState.BattleTroops[i];
                if (!attacker.GetCanAttackOtherTroopMelee(d, fakeHasAttacks)) continue;
                // A target already in melee range is counted without pathfinding. A path is only
                // requested when some movement remains.
                if (CanMeleeFromCurrentPosition(attacker, d.Position))
                    toAttack.Add(d);
                else if (moves > 0)
                {
                    var path = _battlePathfinder.PointsInPath(attacker, attacker.Position, d.Position);
                    if (IsPathValidForMeleeAttack(path, d.Position, attacker, moves)) 
                        toAttack.Add(d);
                }
            }
            return toAttack;
        }

        /// <summary>
        /// Same filters as AllEnemiesWithinMeleeReach but with no movement, so only targets
        /// hittable from the current tile are returned.
        /// </summary>
        public List<IBattleTroopState> AllEnemiesWithinMeleeAttackRange(IBattleTroopState attacker, bool fakeFreshTurn = false)
        {
            bool fakeHasAttacks = fakeFreshTurn && attacker.Stats.Attacks.GetValue() > 0;
            if (!attacker.GetCanAttackMelee(fakeHasAttacks))
                return new List<IBattleTroopState>(0);
        
            var toAttack = new List<IBattleTroopState>();
            for (int i = 0; i < _battleState.BattleTroops.Count; i++)
            {
                var d = _battleState.BattleTroops[i];
                if (attacker.GetCanAttackOtherTroopMelee(d, fakeHasAttacks) && CanMeleeFromCurrentPosition(attacker, d.Position))
                    toAttack.Add(d);
            }
            return toAttack;
        }
        
        public List<IBattleTroopState> AllEnemiesWithinRangedReach(IBattleTroopState attacker, bool fakeFreshTurn = false, int bonusMovement = 0)
        {
            bool fakeHasAttacks = fakeFreshTurn && attacker.Stats.Attacks.GetValue() > 0;
            if (!attacker.GetCanAttackRanged(fakeHasAttacks))
                return new List<IBattleTroopState>(0);

            // Both range bounds are inclusive. With min 2 and max 6, a target at distance 1 is
            // excluded and one at distance 6 is included.
            var range = attacker.Stats.RangedAttack.Range.GetValue();
            int moves = bonusMovement + (fakeFreshTurn ? attacker.Stats.Movement.GetValue() : attacker.MovesLeft);
        
            var toAttack = new List<IBattleTroopState>();
            for (int i = 0; i < _battleState.BattleTroops.Count; i++)
            {
                var d = _battleState.BattleTroops[i];
                if (!attacker.GetCanAttackOtherTroopRanged(d, fakeHasAttacks)) continue;
                // This is straight grid distance from the converter, not path length, so obstacles
                // between the troops do not affect it.
                int distance = Distance(attacker.Position, d.Position);
                if (distance >= range.min 
                    && distance <= range.max)
                    toAttack.Add(d);
                else if (moves > 0)
                {
                    // Out of range but able to move: the target counts if some affordable tile on
                    // the path to it lies within range.
                    var path = _battlePathfinder.PointsInPath(attacker, attacker.Position, d.Position);
                    if (IsPathValidForRangedAttack(path, d.Position, attacker, moves)) 
                        toAttack.Add(d);
                }
            }
            return toAttack;
        }
        
        /// <summary>
        /// Ranged counterpart with no movement: only the current distance against the inclusive
        /// range decides.
        /// </summary>
        public List<IBattleTroopState> AllEnemiesWithinRangedAttackRange(IBattleTroopState attacker, bool fakeFreshTurn = false)
        {
            bool fakeHasAttacks = fakeFreshTurn && attacker.Stats.Attacks.GetValue() > 0;
            if (!attacker.GetCanAttackRanged(fakeHasAttacks))
                return new List<IBattleTroopState>(0);

            var range = attacker.Stats.RangedAttack.Range.GetValue();
            
            var toAttack = new List<IBattleTroopState>();
            for (int i = 0; i < _battleState.BattleTroops.Count; i++)
            {
                var d = _battleState.BattleTroops[i];
                if (!attacker.GetCanAttackOtherTroopRanged(d, fakeHasAttacks)) continue;
                int distance = Distance(attacker.Position, d.Position);
                if (distance >= range.min
                    && distance <= range.max)
                    toAttack.Add(d);
            }
            return toAttack;
        }

        public bool CanMeleeFromCurrentPosition(IBattleTroopState attacker, Vector2Int defenderPosition) 
            => CanMeleeFromPosition(attacker, attacker.Position, defenderPosition);

        /// <summary>
        /// Range, elevation and other rules are left to BattleCalculator, which receives this
        /// facade as the map.
        /// </summary>
        public bool CanMeleeFromPosition(IBattleTroopState attacker, Vector2Int source, Vector2Int target)
            => BattleCalculator.GetIsWithinRange(attacker, source, target, DamageType.Melee, this);

        /// <summary>
        /// The path must be valid, hold at least 2 nodes and end on the target. Every node except
        /// the last, the target's own tile, is scanned in order. The scan fails at the first node
        /// whose floored travel cost exceeds the budget, so with moves 3 a node at cost 4 ends it.
        /// It succeeds at the first node from which melee reaches the target.
        /// </summary>
        private bool IsPathValidForMeleeAttack(IEnumerable<PathNode> pathEnumerable, Vector2Int targetPosition, IBattleTroopState attacker, int moves)
        {
            if (pathEnumerable == null) return false;
            var path = pathEnumerable.ToArray();
            if (!path.GetIsValid() || path.Length < 2 || !path[^1].point.Equals(targetPosition.ToInt2()))
                return false;

            for (int i = 0; i < path.Length - 1; i++)
            {
                if (path[i].flooredTravelCost > moves) return false;
                if (CanMeleeFromPosition(attacker, path[i].point.ToVector2Int(), targetPosition)) 
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Like the melee check, but it needs at least 3 nodes, leaves the last two nodes out of
        /// the scan and tests each candidate by inclusive distance to the target instead of melee
        /// rules.
        /// </summary>
        private bool IsPathValidForRangedAttack(IEnumerable<PathNode> pathEnumerable, Vector2Int targetPosition, IBattleTroopState attacker, int moves)
        {
            if (pathEnumerable == null) return false;
            var path = pathEnumerable.ToArray();
            if (!path.GetIsValid() || path.Length < 3 || !path[^1].point.Equals(targetPosition.ToInt2()))
                return false;

            var range = attacker.Stats.RangedAttack.Range.GetValue();
            
            for (int i = 0; i < path.Length - 2; i++)
            {
                if (path[i].flooredTravelCost > moves) return false;
                var distance = Distance(path[i].point.ToVector2Int(), targetPosition);
                if (distance >= range.min 
                    && distance <= range.max)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects every troop whose position is one of the circle's points around the attacker,
        /// with no team, ability or path filtering. Results follow the converter's point order, and
        /// the cost grows with points times troops.
        /// </summary>
        public List<IBattleTroopState> AllWithinReachNoRestrictions(IBattleTroopState attackingTroop, int reach)
        {
            List<IBattleTroopState> result = new List<IBattleTroopState>();
            var currentlySet = _battleState.BattleTroops;
            foreach (var point in PointsWithinRange(attackingTroop.Position, reach))
            {
                foreach (var troop in currentlySet)
                {
                    var cTroop = troop.Position.ToInt2();
                    if (cTroop.x == point.x && cTroop.y == point.y)
                        result.Add(troop);
                }
            }

            return result;
        }

        public IEnumerable<IBattleTroopState> AllAttackableEnemiesFromCurrentPosition(IBattleTroopState attacker, bool fakeFreshTurn = false) =>
            AllAttackableEnemiesFromPosition(attacker, attacker.Position, fakeFreshTurn);
        
        /// <summary>
        /// Melee has priority. If any troop can be struck in melee from attackPosition, only those
        /// are returned; otherwise the ranged candidates are returned.
        /// </summary>
        public IEnumerable<IBattleTroopState> AllAttackableEnemiesFromPosition(IBattleTroopState attacker, Vector2Int attackPosition, bool fakeFreshTurn = false)
        {
            bool fakeHasAttacks = fakeFreshTurn && attacker.Stats.Attacks.GetValue() > 0;
            if (!attacker.GetCanAttackAtAll(fakeHasAttacks))
                return Enumerable.Empty<IBattleTroopState>();
            
            // Materialised with ToList so Count can be checked; the ranged branch below stays a
            // deferred query evaluated on enumeration.
            var enemiesInMeleeDistance = _battleState.BattleTroops.Where(t => attacker.GetCanAttackOtherTroopMelee(t, fakeHasAttacks) && BattleCalculator.GetDamageType(attacker, attackPosition, t.Position, this) == DamageType.Melee).ToList();
            if (enemiesInMeleeDistance.Count > 0)
                return enemiesInMeleeDistance;

            return _battleState.BattleTroops.Where(t => attacker.GetCanAttackOtherTroopRanged(t, fakeHasAttacks) && BattleCalculator.GetDamageType(attacker, attackPosition, t.Position, this) == DamageType.Ranged);
        }

        /// <summary>
        /// Entity targets must be enabled, have a health component and be attackable by this troop.
        /// </summary>
        public IEnumerable<IMapEntity> AllAttackableMapEntitiesFromCurrentPosition(IBattleTroopState attacker)
        {
            if (!attacker.GetCanAttackAtAll())
                return Enumerable.Empty<IMapEntity>();

            var validTargets = _mapEntityFacade.All.Where(me => me.IsEnabled && me.HasComponent<IHealthComponent>() && attacker.GetCanAttackMapEntityAtAll(me));
            
            // While an enemy troop is in melee range, only entities within melee range are
            // offered, even for a troop that can also shoot.
            if (HasMeleeAttackableEnemiesAtCurrentPosition(attacker))
                return validTargets.Where(me => BattleCalculator.GetIsWithinRange(attacker, me.Position, DamageType.Melee, this));
                
            // With no troop in melee range, a troop able to do both may hit an entity in either
            // melee or ranged range.
            if (attacker.GetCanAttackMelee())
            {
                if (attacker.GetCanAttackRanged())
                    return validTargets.Where(me => BattleCalculator.GetIsWithinRange(attacker, me.Position, DamageType.Melee, this) || BattleCalculator.GetIsWithinRange(attacker, me.Position, DamageType.Ranged, this));
                return validTargets.Where(me => BattleCalculator.GetIsWithinRange(attacker, me.Position, DamageType.Melee, this));
            }
            
            if (attacker.GetCanAttackRanged())
                return validTargets.Where(me => BattleCalculator.GetIsWithinRange(attacker, me.Position, DamageType.Ranged, this));
            return Enumerable.Empty<IMapEntity>();
        }
        
        /// <summary>
        /// Joins melee and ranged reach and removes duplicates by entity Id, so an entity reachable
        /// both ways is listed once.
        /// </summary>
        public IEnumerable<IMapEntity> AllAttackableMapEntities(IBattleTroopState attacker, bool fakeFreshTurn = false)
        {
            var enemiesWithinMeleeReach = AllMapEntitiesWithinMeleeReach(attacker, fakeFreshTurn);
            return enemiesWithinMeleeReach.Concat(AllMapEntitiesWithinRangedReach(attacker, fakeFreshTurn)).DistinctBy(e => e.Id);
        }

        public IEnumerable<IMapEntity> AllMapEntitiesWithinMeleeReach(IBattleTroopState attacker, bool fakeFreshTurn = false)
        {
            if (!attacker.GetCanAttackMelee(fakeFreshTurn))
                return Enumerable.Empty<IMapEntity>();

            // Unlike the troop version, there is no bonusMovement term here.
            int moves = fakeFreshTurn ? attacker.Stats.Movement.GetValue() : attacker.MovesLeft;
        
            var toAttack = new List<IMapEntity>();
            foreach (var d in  _mapEntityFacade.All)
            {
                if (!d.IsEnabled) continue;
                if (!d.HasComponent<IHealthComponent>()) continue;
                if (!attacker.GetCanAttackMapEntityAtAll(d))continue;
                // Entities already in melee range of the current tile are taken without
                // pathfinding.
                if (BattleCalculator.GetIsWithinRange(attacker, d.Position, DamageType.Melee, this))
                    toAttack.Add(d);
                else if (moves > 0)
                {
                    var path = _battlePathfinder.PointsInPath(attacker, attacker.Position, d.Position);
                    if (IsPathValidForMeleeAttack(path, d.Position, attacker, moves)) 
                        toAttack.Add(d);
                }
            }
            return toAttack;
        }
        
        public IEnumerable<IMapEntity> AllMapEntitiesWithinRangedReach(IBattleTroopState attacker, bool fakeFreshTurn = false)
        {
            if (!attacker.GetCanAttackRanged(fakeFreshTurn))
                return Enumerable.Empty<IMapEntity>();

            int moves = fakeFreshTurn ? attacker.Stats.Movement.GetValue() : attacker.MovesLeft;
        
            var toAttack = new List<IMapEntity>();
            foreach (var d in  _mapEntityFacade.All)
            {
                if (!d.IsEnabled) continue;
                if (!d.HasComponent<IHealthComponent>()) continue;
                if (!attacker.GetCanAttackMapEntityAtAll(d)) continue;
                // The ranged check goes through BattleCalculator rather than the raw distance
                // comparison used for troops.
                if (BattleCalculator.GetIsWithinRange(attacker, d.Position, DamageType.Ranged, this))
                    toAttack.Add(d);
                else if (moves > 0)
                {
                    var path = _battlePathfinder.PointsInPath(attacker, attacker.Position, d.Position);
                    if (IsPathValidForRangedAttack(path, d.Position, attacker, moves)) 
                        toAttack.Add(d);
                }
            }
            return toAttack;
        }


        /// <summary>
        /// Same result as AllWithinReachNoRestrictions, with the range given in tiles.
        /// </summary>
        public List<IBattleTroopState> AllTroopsInRange(IBattleTroopState troop, int rangeInTiles)
		{
			return AllWithinReachNoRestrictions(troop, rangeInTiles);
		}

        /// <summary>
        /// True if any troop exerts a zone of control over this troop at its current position.
        /// </summary>
        public bool IsInAZoneOfControl(IBattleTroopState troop)
			=> _battleState.BattleTroops.Any(t => ZoneOfControlTriggerSystem.ExertsZoneOfControl(troop, t, troop.Position, this));

		/// <summary>
		/// Byte operands promote to int, so elevations 2 and 5 give -3, Abs 3 and false; the
		/// subtraction never wraps around.
		/// </summary>
		public bool IsTraversableElevation(Vector2Int a, Vector2Int b) => Mathf.Abs(GetElevation(a) - GetElevation(b)) <= 1;

        /// <summary>
        /// Returns the tile one step past target in the direction from source, on rows whose x
        /// offset depends on row parity. Only the sign of the y difference is used. Same row:
        /// source (2,3) and target (3,3) give (4,3). Odd target row: source (2,2) and target (2,3)
        /// give dx 0, so positive takes the offset value true, ox is 1 and the result is (3,4).
        /// Even target row: source (3,3) and target (2,4) give ox -1 and (1,5). The result is not
        /// checked against the map bounds.
        /// </summary>
        public Vector2Int Opposite(Vector2Int source, Vector2Int target)
        {
            // Identical tiles give no direction to extend, so the call throws.
            if (source == target)
                throw new ArgumentException($"Source and target can't be the same hex {source.x}, {source.y}");

            int dx = target.x - source.x;
            int dy = Math.Sign(target.y - source.y);

            int ox;
            // On the same row only the horizontal sign matters, and the step is one tile further
            // along it.
            if (dy == 0)
                ox = dx > 0 ? 1 : -1;
            else
            {
                // Odd target rows shift the horizontal step right, so a step that is positive or
                // straight down goes to x+1 and a negative one keeps x.
                bool offset = target.y % 2 != 0;
                bool positive = dx == 0 ? offset : dx > 0;
                ox = offset ?
                    positive ? 1 : 0 :
                    positive ? 0 : -1;
            }

            return new Vector2Int(target.x + ox, target.y + dy);
        }

        #region IMapManager
		/// <summary>
		/// Dimensions and type come from the map manager, not the battle state.
		/// </summary>
		public int Width => _mapManager.Width;

        public int Height => _mapManager.Height;

        public LevelType MapType => _mapManager.MapType;

        /// <summary>
        /// Getting and setting go straight to the map manager, so assigning here replaces the
        /// manager's handlers.
        /// </summary>
        public Action<Vector2Int[]> OnChanged { get => _mapManager.OnChanged; set => _mapManager.OnChanged = value; }

        /// <summary>
        /// Reads go through the IMap view of the map manager, writes through IMapManager; each
        /// layer below has a position read, an index read and a position write.
        /// </summary>
        public byte GetTheme(Vector2Int position) => ((IMap)_mapManager).GetTheme(position);
        public byte GetTheme(int index) => ((IMap)_mapManager).GetTheme(index);
        public void SetTheme(Vector2Int position, byte value) => _mapManager.SetTheme(position, value);

        public byte GetType(Vector2Int position) => ((IMap)_mapManager).GetType(position);
        public byte GetType(int index) => ((IMap)_mapManager).GetType(index);
        public void SetType(Vector2Int position, byte value) => _mapManager.SetType(position, value);

        public byte GetCustomType(Vector2Int position) => ((IMap)_mapManager).GetCustomType(position);
        public byte GetCustomType(int index) => ((IMap)_mapManager).GetCustomType(index);
        public void SetCustomType(Vector2Int position, byte value) => _mapManager.SetCustomType(position, value);

        public byte GetElevation(Vector2Int position) => ((IMap)_mapManager).GetElevation(position);
        public byte GetElevation(int index) => ((IMap)_mapManager).GetElevation(index);
        public void SetElevation(Vector2Int position, byte value) => _mapManager.SetElevation(position, value);

        public byte GetDecoration(Vector2Int position) => ((IMap)_mapManager).GetDecoration(position);
        public byte GetDecoration(int index) => ((IMap)_mapManager).GetDecoration(index);
        public void SetDecoration(Vector2Int position, byte value) => _mapManager.SetDecoration(position, value);

        public byte GetEffect(Vector2Int position) => ((IMap)_mapManager).GetEffect(position);
        public byte GetEffect(int index) => ((IMap)_mapManager).GetEffect(index);
        public void SetEffect(Vector2Int position, byte value) => _mapManager.SetEffect(position, value);

        public byte GetWater(Vector2Int position) => ((IMap)_mapManager).GetWater(position);
        public byte GetWater(int index) => ((IMap)_mapManager).GetWater(index);
        public void SetWater(Vector2Int position, byte value) => _mapManager.SetWater(position, value);

        public byte GetStandaloneDecoration(Vector2Int position) => ((IMap)_mapManager).GetStandaloneDecoration(position);
        public byte GetStandaloneDecoration(int index) => ((IMap)_mapManager).GetStandaloneDecoration(index);
        public void SetStandaloneDecoration(Vector2Int position, byte value) => _mapManager.SetStandaloneDecoration(position, value);

        public byte GetVariation(Vector2Int position) => ((IMap)_mapManager).GetVariation(position);
        public byte GetVariation(int index) => ((IMap)_mapManager).GetVariation(index);
        public void SetVariation(Vector2Int position, byte value) => _mapManager.SetVariation(position, value);
        /// <summary>
        /// Takes an int delta rather than a byte value.
        /// </summary>
        public void AddToVariation(Vector2Int position, int value) => _mapManager.AddToVariation(position, value);

        public byte GetRoad(Vector2Int position) => ((IMap)_mapManager).GetRoad(position);
        public byte GetRoad(int index) => ((IMap)_mapManager).GetRoad(index);
        public void SetRoad(Vector2Int position, byte value) => _mapManager.SetRoad(position, value);

        public byte GetBridge(Vector2Int position) => ((IMap)_mapManager).GetBridge(position);
        public byte GetBridge(int index) => ((IMap)_mapManager).GetBridge(index);
        public void SetBridge(Vector2Int position, byte value) => _mapManager.SetBridge(position, value);


        public float3 GetColor(Vector2Int position) => _mapManager.GetColor(position);
        public float3 GetColor(int index) => _mapManager.GetColor(index);
        public void SetColor(Vector2Int position, float3 value) => _mapManager.SetColor(position, value);

        public int GetColorIndex() => _mapManager.GetColorIndex();
        public void SetColorIndex(int color) => _mapManager.SetColorIndex(color);

        /// <summary>
        /// Pushes pending tile changes to the map manager; redraw is passed through unchanged.
        /// </summary>
        public void Apply(bool redraw = true) => _mapManager.Apply(redraw);

        public Action<Vector2Int[]> OnElevationChanged { get => _mapManager.OnElevationChanged; set => _mapManager.OnElevationChanged = value; }

        public int2 GetSeedOffset() => _mapManager.GetSeedOffset();

        #endregion
        
        #region IMapProvider
        /// <summary>
        /// Subscribers are held by the map provider, so they fire for any replacement the provider
        /// makes.
        /// </summary>
        public Action OnMapReplaced { get => _mapProvider.OnMapReplaced; set => _mapProvider.OnMapReplaced = value; }

        public MapFormat GetMap() => _mapProvider.GetMap();

        /// <summary>
        /// The order matters: the map is swapped first, then each team's cache is touched so it
        /// exists, and then all caches are reset to the new map's size.
        /// </summary>
        public void ReplaceMap(MapFormat map, bool silent)
        {
            _mapProvider.ReplaceMap(map, silent);
            
            //There is no guarantee the map size doesn't changes 
            foreach (var team in _battleState.BattleTeams)
                _cacheManager.GetPathfinderCache(team.Id); //calling GetPathfinderCache ensures the cache is build
            // Width and height come from the new map's metadata.
            _cacheManager.ResetCaches(map.Metadata.Size.x, map.Metadata.Size.y);
            
            // Silent replacement skips the readiness notification, but the caches have still been
            // rebuilt.
            if (!silent) 
                OnPathfinderCacheReady.SafeInvoke();
        }

        
        #endregion
    }
}
