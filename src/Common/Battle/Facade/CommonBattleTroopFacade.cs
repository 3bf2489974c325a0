/*
 * Answers questions about the troops in a battle and computes how much damage one stack would deal
 * to another stack or to a map entity. Troops live in the battle state's troop list. Add, Remove
 * and the position updates keep the cache manager's per-team dynamic id caches in step, so point
 * lookups such as GetAtPoint find the right stack. Damage runs from GetDamageType through
 * CalculateDamage, which combines offense, defense, range, deadly range, blocked shots, movement,
 * elevation and resistance into one BattleCalculator call. GetAttackPreview then reuses those
 * multipliers to compute a min and max damage and kill range. Map entities can be targets only if
 * they have a health component, and they count as one unit with zero defense.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// Holds no troop data of its own; All and Get read the battle state's list on every call, so
    /// results reflect the latest additions and removals.
    /// </summary>
    public class CommonBattleTroopFacade : ICommonBattleTroopFacade
    {
        /// <summary>
        /// Owns the troop list and the current troop id that every lookup here reads; a
        /// CurrentTroopId of -1 means no troop is active.
        /// </summary>
        protected IBattleState _battleState;
        /// <summary>
        /// Supplies elevation, distance, lines of points and damage-type decisions;
        /// GetIsWithinAttackRange also casts it to IMapLookup, so the instance passed in must
        /// implement that interface or those calls throw InvalidCastException.
        /// </summary>
        protected ICommonBattleLevelFacade _battleLevelFacade;
        /// <summary>
        /// Used only by IsShotBlocked, to find wall gates on the line of fire.
        /// </summary>
        protected ICommonBattleMapEntityFacade _battleMapEntityFacade;
        /// <summary>
        /// Gives per-team dynamic id caches for point lookups and the set of all such caches, which
        /// troop additions, removals and moves update together.
        /// </summary>
        private ICacheManager _cacheManager;

        public CommonBattleTroopFacade(
            IBattleState battleState,
            ICommonBattleLevelFacade battleLevelFacade,
            ICommonBattleMapEntityFacade battleMapEntityFacade,
            ICacheManager cacheManager)
        {
            // The first three dependencies are required and throw on null; the cache manager is
            // stored as given.
            if (battleState == null)
            {
                throw new ArgumentNullException(nameof(battleState));
            }

            if (battleLevelFacade == null)
            {
                throw new ArgumentNullException(nameof(battleLevelFacade));
            }

            if (battleMapEntityFacade == null)
            {
                throw new ArgumentNullException(nameof(battleMapEntityFacade));
            }

            _battleState = battleState;
            _battleLevelFacade = battleLevelFacade;
            _battleMapEntityFacade = battleMapEntityFacade;
            _cacheManager = cacheManager;
            _battleMapEntityFacade = battleMapEntityFacade;
        }

        /// <summary>
        /// Live view of the battle state's list, dead troops included; callers that want only
        /// fighting stacks must filter with GetIsAlive, as the queries below do.
        /// </summary>
        public IReadOnlyList<IBattleTroopState> All => _battleState.BattleTroops;

        public IBattleTroopState Current
        {
            get
            {
                IBattleTroopState currentTroop = null;
                // When no turn owner is set (-1), a warning is logged and null is returned; null
                // is also returned when the id no longer matches any troop in the list.
                if (_battleState.CurrentTroopId != -1)
                {
                    currentTroop = this.Get(_battleState.CurrentTroopId);
                }
                else
                {
                    Debug.LogWarning(
                        $"Current troop has not been set! BattleState hash({(_battleState.GetHashCode())})");
                }

                return currentTroop;
            }
        }

        /// <summary>
        /// Counts across all teams; a dead stack still in the list is not counted.
        /// </summary>
        public int AliveTroops => this.All.Count(x => x.GetIsAlive());

        public int AliveTroopsForTeam(int teamId)
        {
            return this.All.Count(x => x.TeamId == teamId && x.GetIsAlive());
        }

        /// <summary>
        /// Excludes the given stack itself, by reference, and any dead stacks, so a lone survivor
        /// gets an empty sequence; the result is lazy and re-reads the list each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<IBattleTroopState> GetAllAlliesOf(IBattleTroopState stack)
        {
            return this.All.Where(x => x != stack && x.GetIsAlive() && x.TeamId == stack.TeamId);
        }

        /// <summary>
        /// Unlike the stack overload, no troop is excluded, so this gives the same result as
        /// GetAliveTroopsForTeam.
        /// </summary>
        public IEnumerable<IBattleTroopState> GetAllAlliesOf(int teamId)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId == teamId);
        }

        /// <summary>
        /// Keeps allies holding more than zero of the given essence; the list is a snapshot taken
        /// now, so later deaths or removals do not change it.
        /// </summary>
        public List<IBattleTroopState> GetAllAlliesOfType(IBattleTroopState stack, EssenceType type)
        {
            return this.All.Where(x => x != stack && x.GetIsAlive() && x.TeamId == stack.TeamId &&
                                       x.Stats.Essences.GetValue(type) > 0).ToList();
        }

        public List<IBattleTroopState> GetAllAlliesOfType(int teamId, EssenceType type)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId == teamId && x.Stats.Essences.GetValue(type) > 0)
                .ToList();
        }

        /// <summary>
        /// Every alive troop whose team id differs counts as an enemy, so with more than two teams
        /// all other teams are included.
        /// </summary>
        public IEnumerable<IBattleTroopState> GetAllEnemiesOf(int teamId)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId != teamId);
        }

        public IEnumerable<IBattleTroopState> GetAliveTroopsForTeam(int teamId)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId == teamId);
        }


        public List<IBattleTroopState> GetAllEnemiesOfType(int teamId, EssenceType type)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId != teamId &&
                                       x.Stats.Essences.GetValue(type) > 0).ToList();
        }

        /// <summary>
        /// Ranged status comes from GetIsRanged on each troop, the same check CalculateDamage uses
        /// to reject ranged attacks from non-ranged stacks.
        /// </summary>
        public List<IBattleTroopState> GetAllRangedAlliesOf(IBattleTroopState stack)
        {
            return this.All.Where(x => x != stack && x.GetIsAlive() &&
                                       x.TeamId == stack.TeamId && x.GetIsRanged()).ToList();
        }

        public IEnumerable<IBattleTroopState> GetAllRangedAlliesOf(int teamId)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId == teamId && x.GetIsRanged());
        }

        public IEnumerable<IBattleTroopState> GetAllRangedEnemiesOf(int teamId)
        {
            return this.All.Where(x => x.GetIsAlive() && x.TeamId != teamId && x.GetIsRanged());
        }

        /// <summary>
        /// Linear scan that returns the first troop with a matching id, or null; Add relies on this
        /// to reject duplicate ids, so ids stay unique as long as every troop enters through Add.
        /// </summary>
        public IBattleTroopState Get(int id)
        {
            for (int i = 0; i < _battleState.BattleTroops.Count; i++)
            {
                var battleTroop = _battleState.BattleTroops[i];

                if (battleTroop.Id == id)
                {
                    return battleTroop;
                }
            }

            return null;
        }

        public IBattleTroopState GetAtPoint(int teamId, Vector2Int point)
        {
            // Uses the cache of the given team, so the same point can give different answers for
            // different teams.
            var dynamicCache = _cacheManager.GetDynamicIdCache(teamId);
            DynamicIdCacheResult[] entries = dynamicCache.GetAt(point.ToInt2());

            // No cache entry at the point means nothing is registered there.
            if (entries.Length == 0)
            {
                return null;
            }

            // Picks the first entry at the point whose type is 2; its id is then resolved through
            // Get.
            DynamicIdCacheResult stackEntry =
                entries.FirstOrDefault(entry => entry.type == 2);
            var troopId = stackEntry.id;

            var troopState = Get(troopId);

            // Dead stacks, and ids no longer in the troop list, yield null, so callers only ever
            // receive a living stack.
            if (troopState == null || !troopState.GetIsAlive())
            {
                return null;
            }

            return troopState;
        }

        /// <summary>
        /// Skips null entries and dead stacks; a stack matches when any of its bacterias has the
        /// given type.
        /// </summary>
        public IEnumerable<IBattleTroopState> GetAllWithBacteriaType(BacteriaTypes bacteriaType)
        {
            return this.All.Where(
                x => x != null && x.GetIsAlive() && x.Bacterias.Any(y => y.BacteriaType == bacteriaType));
        }

        /// <summary>
        /// Only the troop list is emptied; the dynamic id caches keep their entries until they are
        /// reset or updated.
        /// </summary>
        public void Clear()
        {
            _battleState.BattleTroops.Clear();
        }

        /// <summary>
        /// Registers the troop in the battle state first and then in every dynamic id cache at its
        /// current position, so GetAtPoint can find it immediately.
        /// </summary>
        public void Add(IBattleTroopState troop)
        {
            if (troop == null)
            {
                throw new ArgumentNullException(nameof(troop));
            }

            // A second troop with an existing id is logged and ignored, leaving both the list and
            // the caches unchanged.
            if (Get(troop.Id) != null)
            {
                Debug.LogError(
                    $"Tried to add troop with id:{troop.Id} twice! Ref: {troop.Reference}. Something is off and a coder should have a look at it.");
                return;
            }

            _battleState.BattleTroops.Add(troop);

            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Add(troop.Id, troop.Position.ToInt2());
            }
        }

        /// <summary>
        /// Removes the stack from the list and then from every dynamic id cache, so it also
        /// disappears from point lookups.
        /// </summary>
        public void Remove(int id)
        {
            var stack = this.Get(id);
            _battleState.BattleTroops.Remove(stack);

            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Remove(stack.Id);
            }
        }


        /// <summary>
        /// Moves a single troop, then updates each cache in place with Move instead of rebuilding
        /// it.
        /// </summary>
        public void UpdatePosition(int troopId, Vector2Int newPosition)
        {
            var troop = this.Get(troopId);
            troop.Position = newPosition;

            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Move(troopId, newPosition.ToInt2());
            }
        }

        /// <summary>
        /// Sets every new position first and then resets the caches once, instead of moving each id
        /// in every cache; because ResetDynamicMapCache acts only while the application is playing,
        /// the caches are not refreshed here outside play mode.
        /// </summary>
        public void UpdatePositions(IEnumerable<(int troopId, Vector2Int newPosition)> updates)
        {
            foreach (var (troopId, newPosition) in updates)
            {
                var troop = this.Get(troopId);
                troop.Position = newPosition;
            }

            ResetDynamicMapCache();
        }

        /// <summary>
        /// Uses the attacker's current cell as the attack position.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop)
        {
            return GetAttackPreview(attackingBattleTroop, defendingBattleTroop, attackingBattleTroop.Position);
        }

        /// <summary>
        /// Runs a full damage calculation at the given position to get the damage type and
        /// multipliers, then builds the preview from that result.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, Vector2Int attackPosition)
        {
            var initialDamageCalculation = CalculateDamage(attackingBattleTroop, attackPosition, defendingBattleTroop);

            return GetAttackPreview(attackingBattleTroop, defendingBattleTroop, initialDamageCalculation);
        }

        /// <summary>
        /// Get attack preview for specific damage type.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1)
        {
            // Each non-null forced flag overrides the matching range, deadly range, movement or
            // line-of-fire check; null leaves that check to the map.
            var initialDamageCalculation = CalculateDamage(attackingBattleTroop, defendingBattleTroop, damageType, forceIsWithinRange, forceIsWithinDeadlyRange, forceHasMoved, forceShotBlocked, extraMultiplier);

            return GetAttackPreview(attackingBattleTroop, defendingBattleTroop, initialDamageCalculation);
        }

        /// <summary>
        /// Get attack preview for specific damage type.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, int forcedAttackingTroopSize, int forcedDefendingTroopSize, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1)
        {
            // The forced sizes are applied only when the preview computes min and max damage; this
            // initial calculation still uses the stacks' real sizes, and the preview reads only
            // its multipliers and type.
            var initialDamageCalculation = CalculateDamage(attackingBattleTroop, defendingBattleTroop, damageType, forceIsWithinRange, forceIsWithinDeadlyRange, forceHasMoved, forceShotBlocked, extraMultiplier);

            return GetAttackPreview(attackingBattleTroop, defendingBattleTroop, initialDamageCalculation, forcedAttackingTroopSize, forcedDefendingTroopSize);
        }

        /// <summary>
        /// A teleporter attack is treated as always within range; when the flag is false, range is
        /// computed normally.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, bool areEnemiesTeleporter)
        {
            return GetAttackPreview(attackingBattleTroop, defendingBattleTroop, damageType, forceIsWithinRange: areEnemiesTeleporter ? true : null);
        }

        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, int forcedAttackingTroopSize, int forcedDefendingTroopSize, bool areEnemiesTeleporter)
        {
            return GetAttackPreview(attackingBattleTroop, defendingBattleTroop, damageType, forcedAttackingTroopSize, forcedDefendingTroopSize, forceIsWithinRange: areEnemiesTeleporter ? true : null);
        }

        /// <summary>
        /// Shared preview builder: takes the multipliers and type from an existing DamageResult and
        /// recomputes damage twice, once with the bottom and once with the top of the attacker's
        /// damage range.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop,
            IBattleTroopState defendingBattleTroop, DamageResult initialDamageCalculation, int? forcedAttackingTroopSize = null, int? forcedDefendingTroopSize = null)
        {
            // Forced sizes replace the stacks' own sizes, so callers can preview against
            // hypothetical stack counts.
            int attackingTroopSize = forcedAttackingTroopSize ?? attackingBattleTroop.Stats.Size;
            int defendingTroopSize = forcedDefendingTroopSize ?? defendingBattleTroop.Stats.Size;

            var attackPreview = new AttackPreview
            {
                AttackerStateId = attackingBattleTroop.Id,
                DefenderStateId = defendingBattleTroop.Id,
            };

            // An invalid calculation yields a preview holding only the two ids and the Invalid
            // type; the ranges and multipliers keep their defaults.
            if (initialDamageCalculation.Type == DamageType.Invalid)
            {
                attackPreview.DamageType = DamageType.Invalid;
                return attackPreview;
            }

            attackPreview.RangedDamageMultiplier = initialDamageCalculation.RangedDamageMultiplier;
            attackPreview.ResistanceMultiplier = initialDamageCalculation.ResistanceMultiplier;
            attackPreview.HighgroundMultiplier = initialDamageCalculation.HighgroundMultiplier;
            attackPreview.DamageMultiplier = initialDamageCalculation.DamageMultiplier;

            // Offense is chosen per damage type, so melee, ranged and spell attacks each use their
            // own value.
            var offense = BattleCalculator.GetOffenseValue(attackingBattleTroop, initialDamageCalculation.Type);

            // ToMin and ToMax turn the damage range into two single-value ranges, one for each
            // damage pass below.
            MinMax damageMin = attackingBattleTroop.Stats.Damage.GetValue().ToMin();
            MinMax damageMax = attackingBattleTroop.Stats.Damage.GetValue().ToMax();

            // In the preview, a blessed attacker uses top damage for both bounds and a cursed
            // attacker uses bottom damage for both; when both flags are set, blessed wins because
            // it is checked first.
            if (attackingBattleTroop.IsBlessed)
            {
                damageMin = damageMax;
            }
            else if (attackingBattleTroop.IsCursed)
            {
                damageMax = damageMin;
            }

            // Passes the defender's current health and max health so that kills account for a
            // partly damaged unit; the two calls share every multiplier, so only the damage value
            // differs between them.
            var minDamage = BattleCalculator.CalculateDamage(offense, damageMin,
                attackingTroopSize, defendingBattleTroop.Stats.Defense.GetValue(),
                defendingBattleTroop.CurrentHealth, defendingBattleTroop.Stats.MaxHealth.GetValue(),
                defendingTroopSize, attackPreview.RangedDamageMultiplier,
                attackPreview.ResistanceMultiplier, attackPreview.HighgroundMultiplier, attackPreview.DamageMultiplier);
            var maxDamage = BattleCalculator.CalculateDamage(offense, damageMax, attackingTroopSize,
                defendingBattleTroop.Stats.Defense.GetValue(),
                defendingBattleTroop.CurrentHealth, defendingBattleTroop.Stats.MaxHealth.GetValue(),
                defendingTroopSize, attackPreview.RangedDamageMultiplier,
                attackPreview.ResistanceMultiplier, attackPreview.HighgroundMultiplier, attackPreview.DamageMultiplier);

            // Pairs the two passes into the spread shown for the attack; for example, a blessed
            // attacker gets equal lower and upper bounds.
            attackPreview.KillRange = new MinMax(minDamage.Kills, maxDamage.Kills);
            attackPreview.DamageRange = new MinMax(minDamage.Damage, maxDamage.Damage);
            attackPreview.DamageType = initialDamageCalculation.Type;

            return attackPreview;
        }

        /// <summary>
        /// Previews an attack on a map entity from the attacker's current cell.
        /// </summary>
        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IMapEntity mapEntity)
        {
            return GetAttackPreview(attackingBattleTroop, attackingBattleTroop.Position, mapEntity);
        }

        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IMapEntity mapEntity)
        {
            // The damage type is decided for this position first, and the position is passed on so
            // that range and elevation checks use it too.
            var damageType = GetDamageType(attackingBattleTroop, attackPosition, mapEntity);
            return GetAttackPreview(attackingBattleTroop, mapEntity, damageType, attackPosition: attackPosition);
        }

        public AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IMapEntity mapEntity, DamageType damageType, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1, Vector2Int? attackPosition = null)
        {
            // Only entities with a health component can be attacked; any other entity throws.
            var healthComponent = mapEntity.GetComponent<IHealthComponent>();
            if (healthComponent == null)
            {
                throw new InvalidOperationException($"Cannot generate attack preview with no health component! {(BattleMapEntities)mapEntity.BlueprintId}");
            }

            var attackPreview = new AttackPreview
            {
                AttackerStateId = attackingBattleTroop.Id,
                DefenderStateId = mapEntity.Id
            };

            // An invalid type returns before any damage is computed.
            if (damageType == DamageType.Invalid)
            {
                attackPreview.DamageType = DamageType.Invalid;
                return attackPreview;
            }

            // A null attack position falls back to the attacker's current cell.
            var initialDamageCalculation = CalculateDamage(attackingBattleTroop, attackPosition ?? attackingBattleTroop.Position, mapEntity, damageType, forceIsWithinRange, forceIsWithinDeadlyRange, forceHasMoved, forceShotBlocked, extraMultiplier);

            attackPreview.RangedDamageMultiplier = initialDamageCalculation.RangedDamageMultiplier;
            attackPreview.ResistanceMultiplier = initialDamageCalculation.ResistanceMultiplier;
            attackPreview.HighgroundMultiplier = initialDamageCalculation.HighgroundMultiplier;
            attackPreview.DamageMultiplier = initialDamageCalculation.DamageMultiplier;

            var offense = BattleCalculator.GetOffenseValue(attackingBattleTroop, damageType);

            // Map entities have no defense stat, so zero is used here, and they count as a single
            // unit below.
            const int defense = 0;

            MinMax damageMin = attackingBattleTroop.Stats.Damage.GetValue().ToMin();
            MinMax damageMax = attackingBattleTroop.Stats.Damage.GetValue().ToMax();

            if (attackingBattleTroop.IsBlessed)
            {
                damageMin = damageMax;
            }
            else if (attackingBattleTroop.IsCursed)
            {
                damageMax = damageMin;
            }

            // Same min and max damage passes as for troops, but always with the attacker's real
            // size and a defender size of 1.
            var minDamage = BattleCalculator.CalculateDamage(offense, damageMin,
                attackingBattleTroop.Stats.Size, defense,
                healthComponent.HealthLeft, healthComponent.MaxHealth.GetValue(),
                1, attackPreview.RangedDamageMultiplier,
                attackPreview.ResistanceMultiplier, attackPreview.HighgroundMultiplier, attackPreview.DamageMultiplier);
            var maxDamage = BattleCalculator.CalculateDamage(offense, damageMax,
                attackingBattleTroop.Stats.Size, defense,
                healthComponent.HealthLeft, healthComponent.MaxHealth.GetValue(),
                1, attackPreview.RangedDamageMultiplier,
                attackPreview.ResistanceMultiplier, attackPreview.HighgroundMultiplier, attackPreview.DamageMultiplier);

            attackPreview.KillRange = new MinMax(minDamage.Kills, maxDamage.Kills);
            attackPreview.DamageRange = new MinMax(minDamage.Damage, maxDamage.Damage);
            attackPreview.DamageType = initialDamageCalculation.Type;

            return attackPreview;
        }

        /// <summary>
        /// Entry point for attacking a map entity when the damage type is not yet known; the type
        /// is derived from the attack position and the entity's cell.
        /// </summary>
        public DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IMapEntity mapEntity)
        {
            var healthComponent = mapEntity.GetComponent<IHealthComponent>();
            if (healthComponent == null)
            {
                throw new InvalidOperationException($"Cannot attack a map entity with no health component! {(BattleMapEntities)mapEntity.BlueprintId}");
            }

            var damageType = GetDamageType(attackingBattleTroop, attackPosition, mapEntity);
            // An invalid type returns a result built from the entity's health, with 0 as the last
            // argument and tagged Invalid, so callers can detect it from Type alone.
            if (damageType == DamageType.Invalid)
            {
                var invalidDamageResult = BattleCalculator.GenerateDamageResult(healthComponent.HealthLeft, healthComponent.MaxHealth.GetValue(), 1, 0);
                invalidDamageResult.Type = DamageType.Invalid;
                return invalidDamageResult;
            }

            return CalculateDamage(attackingBattleTroop, attackPosition, mapEntity, damageType);
        }

        public DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, IMapEntity mapEntity, DamageType damageType, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1)
        {
            return CalculateDamage(attackingBattleTroop, attackingBattleTroop.Position, mapEntity, damageType, forceIsWithinRange, forceIsWithinDeadlyRange, forceHasMoved, forceShotBlocked, extraMultiplier);
        }

        /// <summary>
        /// Core map-entity calculation; it mirrors the troop version but uses zero defense, one
        /// defending unit and a resistance multiplier of 1.
        /// </summary>
        private DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IMapEntity mapEntity, DamageType damageType, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1)
        {
            var healthComponent = mapEntity.GetComponent<IHealthComponent>();
            if (healthComponent == null)
            {
                throw new InvalidOperationException($"Cannot attack a map entity with no health component! {(BattleMapEntities)mapEntity.BlueprintId}");
            }

            var offense = BattleCalculator.GetOffenseValue(attackingBattleTroop, damageType);

            // Each forced value wins over the computed check; the moved flag is forceHasMoved when
            // given, otherwise true only when the attacker has taken moves and gets the ranged
            // penalty for moving, because ?? binds more loosely than &&.
            var isWithinRange = forceIsWithinRange ?? GetIsWithinAttackRange(attackingBattleTroop, attackPosition, mapEntity.Position, damageType);
            var isWithinDeadlyRange = forceIsWithinDeadlyRange ?? GetIsWithinDeadlyRange(attackingBattleTroop, attackPosition, mapEntity.Position, damageType);
            var shotBlocked = forceShotBlocked ?? IsShotBlocked(attackingBattleTroop, attackPosition, mapEntity.Position, out _);
            float rangedDamageMultiplier = GetRangedDamageMultiplier(damageType, isWithinRange, isWithinDeadlyRange, forceHasMoved ?? attackingBattleTroop.MovesTaken > 0 && attackingBattleTroop.GetsRangedDamagePenaltyForMoving(), shotBlocked);
            // extraMultiplier scales the ranged multiplier, so an out-of-range result of 0 stays
            // 0.
            rangedDamageMultiplier *= extraMultiplier;

            var highgroundMultiplier = GetHighgroundMultiplier(attackPosition, mapEntity.Position);

            const int defense = 0;

            // DamageMultiplier is a percentage bonus: a stat of 25 gives a factor of 1.25, and 0
            // leaves damage unchanged.
            var damageResult = BattleCalculator.CalculateDamage(offense, attackingBattleTroop.Stats.DamageWithBlessedStatus,
                attackingBattleTroop.Stats.Size, defense, healthComponent.HealthLeft, healthComponent.MaxHealth.GetValue(),
                1,
                rangedDamageMultiplier, 1, highgroundMultiplier,
                1f + attackingBattleTroop.Stats.DamageMultiplier.GetValue() * 0.01f);

            // StateId and Type are set after the calculation so the result names its target and
            // its damage kind.
            damageResult.StateId = mapEntity.Id;
            damageResult.Type = damageType;

            return damageResult;
        }

        /// <summary>
        /// Troop counterpart of the map-entity entry point: decides the type, returns an
        /// Invalid-tagged result built from the defender's health and size when no attack is
        /// possible, and otherwise runs the full calculation.
        /// </summary>
        public DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IBattleTroopState defendingBattleTroop)
        {
            var damageType = GetDamageType(attackingBattleTroop, attackPosition, defendingBattleTroop);
            if (damageType == DamageType.Invalid)
            {
                var invalidDamageResult = BattleCalculator.GenerateDamageResult(defendingBattleTroop.CurrentHealth, defendingBattleTroop.Stats.MaxHealth.GetValue(), defendingBattleTroop.Stats.Size, 0);
                invalidDamageResult.Type = DamageType.Invalid;
                return invalidDamageResult;
            }

            return CalculateDamage(attackingBattleTroop, attackPosition, defendingBattleTroop, damageType);
        }

        public DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1)
        {
            return CalculateDamage(attackingBattleTroop, attackingBattleTroop.Position, defendingBattleTroop, damageType, forceIsWithinRange, forceIsWithinDeadlyRange, forceHasMoved, forceShotBlocked, extraMultiplier);
        }

        /// <summary>
        /// Maps the flags onto forced values: a teleporter forces in-range, ignoreOvermoved forces
        /// not-moved, and distanceDamagePercentage becomes the extra multiplier; a false flag
        /// leaves the matching check computed.
        /// </summary>
        public DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, bool areEnemiesTeleporter, bool ignoreMorale, bool ignoreFatigue, bool ignoreOvermoved, float distanceDamagePercentage)
        {
            return CalculateDamage(attackingBattleTroop, defendingBattleTroop, damageType, forceIsWithinRange: areEnemiesTeleporter ? true : null,
                forceHasMoved: ignoreOvermoved ? false : null, extraMultiplier: distanceDamagePercentage);
        }

        public DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IBattleTroopState defendingBattleTroop, DamageType damageType, bool? forceIsWithinRange = null, bool? forceIsWithinDeadlyRange = null, bool? forceHasMoved = null, bool? forceShotBlocked = null, float extraMultiplier = 1)
        {
            // A non-ranged stack asked for ranged damage gets an Invalid result instead of a
            // computed one.
            if (damageType == DamageType.Ranged && !attackingBattleTroop.GetIsRanged())
            {
                var invalidDamageResult = BattleCalculator.GenerateDamageResult(defendingBattleTroop.CurrentHealth, defendingBattleTroop.Stats.MaxHealth.GetValue(), defendingBattleTroop.Stats.Size, 0);
                invalidDamageResult.Type = DamageType.Invalid;
                return invalidDamageResult;
            }

            var offense = BattleCalculator.GetOffenseValue(attackingBattleTroop, damageType);
            // Like offense, defense depends on the damage type.
            var defense = BattleCalculator.GetDefenseValue(defendingBattleTroop, damageType);

            var isWithinRange = forceIsWithinRange ?? GetIsWithinAttackRange(attackingBattleTroop, attackPosition, defendingBattleTroop.Position, damageType);
            var isWithinDeadlyRange = forceIsWithinDeadlyRange ?? GetIsWithinDeadlyRange(attackingBattleTroop, attackPosition, defendingBattleTroop.Position, damageType);
            var shotBlocked = forceShotBlocked ?? IsShotBlocked(attackingBattleTroop, attackPosition, defendingBattleTroop.Position, out _);
            float rangedDamageMultiplier = GetRangedDamageMultiplier(damageType, isWithinRange, isWithinDeadlyRange, forceHasMoved ?? attackingBattleTroop.MovesTaken > 0 && attackingBattleTroop.GetsRangedDamagePenaltyForMoving(), shotBlocked);
            rangedDamageMultiplier *= extraMultiplier;

            var highgroundMultiplier = GetHighgroundMultiplier(attackPosition, defendingBattleTroop.Position);
            // Resistance defaults to 1, which also covers Invalid and any type the switch does not
            // list.
            float resistanceMultiplier = 1;

            switch (damageType)
            {
                case DamageType.Invalid:
                    break;
                case DamageType.Ranged:
                    // Ranged and melee resistance come from the defender's matching attack stats.
                    resistanceMultiplier = defendingBattleTroop.Stats.RangedAttack.GetResistanceMultiplier();
                    break;
                case DamageType.Melee:
                    resistanceMultiplier = defendingBattleTroop.Stats.MeleeAttack.GetResistanceMultiplier();
                    break;
                case DamageType.Spell:
                    // Spell resistance is a percentage capped at 100: a value of 30 gives 0.7, and
                    // 150 is capped to give 0.
                    resistanceMultiplier = 1 - Mathf.Min(1, defendingBattleTroop.Stats.SpellDamageResistancePercent.GetValue() * 0.01f);
                    break;
            }

            // Uses DamageWithBlessedStatus directly, whereas GetAttackPreview rebuilds the min and
            // max bounds itself from the damage range.
            var damageResult = BattleCalculator.CalculateDamage(offense, attackingBattleTroop.Stats.DamageWithBlessedStatus,
                attackingBattleTroop.Stats.Size, defense, defendingBattleTroop.CurrentHealth, defendingBattleTroop.Stats.MaxHealth.GetValue(),
                defendingBattleTroop.Stats.Size, rangedDamageMultiplier, resistanceMultiplier, highgroundMultiplier,
                1f + attackingBattleTroop.Stats.DamageMultiplier.GetValue() * 0.01f);

            damageResult.StateId = defendingBattleTroop.Id;
            damageResult.Type = damageType;

            return damageResult;
        }


        /// <summary>
        /// Out of range returns 0 for any damage type; for ranged attacks, moving halves, deadly
        /// range doubles and a blocked shot halves again, so moved, deadly and blocked gives 1 ×
        /// 0.5 × 2 × 0.5 = 0.5, while in-range melee and spell attacks get 1.
        /// </summary>
        private static float GetRangedDamageMultiplier(DamageType damageType, bool isWithinRange, bool isWithinDeadlyRange,
            bool hasMoved, bool shotBlocked)
        {
            if (!isWithinRange)
            {
                return 0;
            }

            float multiplier = 1;

            if (damageType == DamageType.Ranged)
            {
                if (hasMoved)
                {
                    multiplier *= 0.5f;
                }

                if (isWithinDeadlyRange)
                {
                    multiplier *= 2f;
                }

                if (shotBlocked)
                {
                    multiplier *= 0.5f;
                }
            }

            return multiplier;
        }

        /// <summary>
        /// Both overloads defer to BattleCalculator and pass the level facade for map information;
        /// only the target's position is used.
        /// </summary>
        public DamageType GetDamageType(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IBattleTroopState defendingBattleTroop)
        {
            return BattleCalculator.GetDamageType(attackingBattleTroop, attackPosition, defendingBattleTroop.Position,
                _battleLevelFacade);
        }
        
        public DamageType GetDamageType(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IMapEntity mapEntity)
        {
            return BattleCalculator.GetDamageType(attackingBattleTroop, attackPosition, mapEntity.Position,
                _battleLevelFacade);
        }

        /// <summary>
        /// Casts the level facade to IMapLookup for the range check; this overload lets
        /// BattleCalculator use the attacker's own position.
        /// </summary>
        public bool GetIsWithinAttackRange(IBattleTroopState attacker, Vector2Int defenderPosition, DamageType type)
        {
            return BattleCalculator.GetIsWithinRange(attacker, defenderPosition, type, (IMapLookup)_battleLevelFacade);
        }

        public bool GetIsWithinAttackRange(IBattleTroopState attacker, Vector2Int attackerPosition, Vector2Int defenderPosition, DamageType type)
        {
            return BattleCalculator.GetIsWithinRange(attacker, attackerPosition, defenderPosition, type, (IMapLookup)_battleLevelFacade);
        }

        public bool GetIsWithinDeadlyRange(IBattleTroopState attacker, Vector2Int defenderPosition, DamageType type)
        {
            return GetIsWithinDeadlyRange(attacker, attacker.Position, defenderPosition, type);
        }

        /// <summary>
        /// Only ranged attacks have a deadly range, and the check is inclusive, so a distance equal
        /// to DeadlyRange counts.
        /// </summary>
        public bool GetIsWithinDeadlyRange(IBattleTroopState attacker, Vector2Int attackPosition, Vector2Int defenderPosition, DamageType type)
        {
            if (type != DamageType.Ranged)
            {
                return false;
            }
            return this._battleLevelFacade.Distance(attackPosition, defenderPosition) <= attacker.Stats.RangedAttack.DeadlyRange.GetValue();
        }
        
        /// <summary>
        /// Adds 0.2 for the first level of height difference and 0.1 for each further level, with
        /// the sign positive when the attacker is higher: attacker at 3 and defender at 1 gives 1 +
        /// 0.2 + 0.1 = 1.3, attacker at 1 and defender at 2 gives 0.8, and equal heights give 1.
        /// </summary>
        private float GetHighgroundMultiplier(Vector2Int attackerPosition, Vector2Int defenderPosition)
        {
            float multiplier = 1;

            var attackerGround = this._battleLevelFacade.GetElevation(attackerPosition);
            var defenderGround = this._battleLevelFacade.GetElevation(defenderPosition);
            int group = attackerGround - defenderGround;
            if (group != 0)
            {
                bool negative = group < 0;
                group = Mathf.Abs(group);

                float modifier = 0.2f;
                group--;
                modifier += 0.1f * group;

                multiplier += modifier * (negative ? -1 : 1);
            }

            return multiplier;
        }

        /// <summary>
        /// Resolves both ids and checks the line between the two troops' current cells.
        /// </summary>
        public bool IsShotBlocked(int attackingTroopId, int defendingTroopId, out Vector2Int? blockingPosition)
        {
            var attackingTroop = this.Get(attackingTroopId);
            var defendingTroop = this.Get(defendingTroopId);

            return IsShotBlocked(attackingTroop, attackingTroop.Position, defendingTroop.Position, out blockingPosition);
        }
        
        public bool IsShotBlocked(IBattleTroopState attacker, Vector2Int attackerPosition, Vector2Int targetPosition, out Vector2Int? blockingPosition)
        {
            // Lobbing attacks skip the line check entirely, so they are never blocked and report
            // no blocking position.
            if (attacker.Stats.RangedAttack.Lobbing)
            {
                blockingPosition = null;
                return false;
            }

            var shotHeight = this._battleLevelFacade.GetElevation(attackerPosition);
            // The first and last points are the shooter's and the target's cells, so the loop
            // starts at 1 and stops before the end; adjacent cells leave nothing to check.
            var points = this._battleLevelFacade.PointsInLine(attackerPosition, targetPosition);
            const int shotHeightModifier = 2;
            for (var i = 1; i < (points.Length - 1); i++)
            {
                var point = new Vector2Int(points[i].x, points[i].y);

                var height = this._battleLevelFacade.GetElevation(point);
                // Terrain blocks when it is at least two levels above the shooter's cell: a
                // shooter at 1 is blocked by a cell at 3 but not by one at 2.
                if (height >= (shotHeight + shotHeightModifier))
                {
                    blockingPosition = point;
                    return true;
                }
                
                // Map entities are looked up through the attacker's team.
                var mapEntity = this._battleMapEntityFacade.GetAt(attacker.TeamId, point);
                if (mapEntity != null)
                {
                    // A wall gate counts as two levels above its cell, so it blocks when its cell
                    // is at least as high as the shooter's, but only when GetAtPoint finds no
                    // living troop on that cell.
                    if ((mapEntity.Category == MapEntityCategory.TownWallGate) && ((height + 2) >= (shotHeight + shotHeightModifier)) && this.GetAtPoint(attacker.TeamId, point) == null)
                    {
                        blockingPosition = point;
                        return true; 
                    }
                }
            }

            // No blocking point was found along the line.
            blockingPosition = null;
            return false;
        }

        /// <summary>
        /// Resets every dynamic id cache, but only while the application is playing;
        /// UpdatePositions calls this after its batch of position changes.
        /// </summary>
        public void ResetDynamicMapCache()
        {
            if (Application.isPlaying)
            {
                foreach (var cache in _cacheManager.AllDynamicIdCaches)
                {
                    cache.Reset(true);
                }
            }
        }
    }
}
