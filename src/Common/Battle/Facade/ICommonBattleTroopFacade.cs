/*
 * Declares the battle troop registry and the combat maths built on it. Troops are held by id and
 * by team-relative grid point, filtered into enemies, allies, ranged units and bacteria carriers,
 * and moved with UpdatePosition or UpdatePositions. Damage can be asked for in two ways:
 * CalculateDamage returns a DamageResult, while the GetAttackPreview overloads return an
 * AttackPreview, one of them built from a DamageResult the caller already holds. Targets can be
 * troops or map entities, and many overloads take nullable force flags, null by default, for
 * range, deadly range, movement and blocked shots.
 */
using SongsOfConquest.Common.Entities;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    public interface ICommonBattleTroopFacade
    {
        IReadOnlyList<IBattleTroopState> All { get; }

        IBattleTroopState Current { get; }

        IBattleTroopState Get(int id);

        IBattleTroopState GetAtPoint(int teamId, Vector2Int point);

		IEnumerable<IBattleTroopState> GetAllWithBacteriaType(BacteriaTypes bacteriaType);
        IEnumerable<IBattleTroopState> GetAllEnemiesOf(int teamId);

        IEnumerable<IBattleTroopState> GetAliveTroopsForTeam(int teamId);

		IEnumerable<IBattleTroopState> GetAllRangedEnemiesOf(int teamId);

		/// <summary>
		/// Allies can be asked for either by troop or by team id.
		/// </summary>
		IEnumerable<IBattleTroopState> GetAllAlliesOf(IBattleTroopState stack);

        IEnumerable<IBattleTroopState> GetAllAlliesOf(int teamId);

		/// <summary>
		/// Unlike its team-id overload, this one returns a List, so the caller can index into the
		/// result or change it.
		/// </summary>
		List<IBattleTroopState> GetAllRangedAlliesOf(IBattleTroopState stack);

        IEnumerable<IBattleTroopState> GetAllRangedAlliesOf(int teamId);

        int AliveTroops { get; }

        int AliveTroopsForTeam(int teamId);

        /// <summary>
        /// Takes no damage type or attack position; the next overload adds attackPosition.
        /// </summary>
        AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop);

		AttackPreview GetAttackPreview(
            IBattleTroopState attackingBattleTroop,
            IBattleTroopState defendingBattleTroop,
            Vector2Int attackPosition);

		/// <summary>
		/// extraMultiplier defaults to 1f, so leaving it out passes a factor of one. The four force
		/// flags come before it and can be passed by name to skip the others.
		/// </summary>
		AttackPreview GetAttackPreview(
            IBattleTroopState attackingBattleTroop,
            IBattleTroopState defendingBattleTroop,
            DamageType damageType,
            bool? forceIsWithinRange = null,
            bool? forceIsWithinDeadlyRange = null,
            bool? forceHasMoved = null,
            bool? forceShotBlocked = null,
            float extraMultiplier = 1f);

		/// <summary>
		/// Here the forced troop sizes are plain ints that must be given, unlike the nullable ones
		/// on the DamageResult overload.
		/// </summary>
		AttackPreview GetAttackPreview(
            IBattleTroopState attackingBattleTroop,
            IBattleTroopState defendingBattleTroop,
            DamageType damageType,
            int forcedAttackingTroopSize,
            int forcedDefendingTroopSize,
            bool? forceIsWithinRange = null,
            bool? forceIsWithinDeadlyRange = null,
            bool? forceHasMoved = null,
            bool? forceShotBlocked = null,
            float extraMultiplier = 1f
        );

		/// <summary>
		/// A teleporting enemy is taken to be within range wherever it stands.
		/// </summary>
		AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, bool areEnemiesTeleporter);

		/// <summary>
		/// Teleporter variant that also pins both troop sizes.
		/// </summary>
		AttackPreview GetAttackPreview(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, int forcedAttackingTroopSize, int forcedDefendingTroopSize, bool areEnemiesTeleporter);

		/// <summary>
		/// Builds from a DamageResult the caller already has, such as one returned by
		/// CalculateDamage; the forced sizes may be left null.
		/// </summary>
		AttackPreview GetAttackPreview(
            IBattleTroopState attackingBattleTroop,
            IBattleTroopState defendingBattleTroop,
            DamageResult initialDamageCalculation,
            int? forcedAttackingTroopSize = null,
            int? forcedDefendingTroopSize = null
        );

		/// <summary>
		/// Map entity targets, first without and then with an explicit attackPosition.
		/// </summary>
		AttackPreview GetAttackPreview(
           IBattleTroopState attackingBattleTroop,
           IMapEntity mapEntity
        );

        AttackPreview GetAttackPreview(
            IBattleTroopState attackingBattleTroop,
            Vector2Int attackPosition,
            IMapEntity mapEntity
        );

        /// <summary>
        /// Here attackPosition is the last optional parameter and is nullable, whereas the
        /// troop-target overloads take it as a required second argument.
        /// </summary>
        AttackPreview GetAttackPreview(
            IBattleTroopState attackingBattleTroop,
            IMapEntity mapEntity,
            DamageType damageType,
            bool? forceIsWithinRange = null,
            bool? forceIsWithinDeadlyRange = null,
            bool? forceHasMoved = null,
            bool? forceShotBlocked = null,
            float extraMultiplier = 1f,
            Vector2Int? attackPosition = null
        );

		/// <summary>
		/// The CalculateDamage overloads mirror the preview overloads for map entity and troop
		/// targets, but return the DamageResult itself.
		/// </summary>
		DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IMapEntity mapEntity);

		DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop,
            IMapEntity mapEntity,
            DamageType damageType,
            bool? forceIsWithinRange = null,
            bool? forceIsWithinDeadlyRange = null,
            bool? forceHasMoved = null,
            bool? forceShotBlocked = null,
            float extraMultiplier = 1f);

		DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IBattleTroopState defendingBattleTroop);

		DamageResult CalculateDamage(
            IBattleTroopState attackingBattleTroop,
            IBattleTroopState defendingBattleTroop,
            DamageType damageType,
            bool? forceIsWithinRange = null,
            bool? forceIsWithinDeadlyRange = null,
            bool? forceHasMoved = null,
            bool? forceShotBlocked = null,
            float extraMultiplier = 1f);

		/// <summary>
		/// The battle has no morale or fatigue, so ignoring them changes nothing; ignoring overmoving
		/// drops the moved penalty, and distanceDamagePercentage scales the damage.
		/// </summary>
		DamageResult CalculateDamage(IBattleTroopState attackingBattleTroop, IBattleTroopState defendingBattleTroop, DamageType damageType, bool areEnemiesTeleporter, bool ignoreMorale, bool ignoreFatigue, bool ignoreOvermoved, float distanceDamagePercentage);

		DamageResult CalculateDamage(
            IBattleTroopState attackingBattleTroop,
            Vector2Int attackPosition,
            IBattleTroopState defendingBattleTroop,
            DamageType damageType,
            bool? forceIsWithinRange = null,
            bool? forceIsWithinDeadlyRange = null,
            bool? forceHasMoved = null,
            bool? forceShotBlocked = null,
            float extraMultiplier = 1f);

		/// <summary>
		/// Picks the DamageType for an attack from attackPosition; the result can then feed the
		/// overloads that require a damageType.
		/// </summary>
		DamageType GetDamageType(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IBattleTroopState defendingBattleTroop);

		DamageType GetDamageType(IBattleTroopState attackingBattleTroop, Vector2Int attackPosition, IMapEntity defendingMapEntity);

		/// <summary>
		/// In the range checks, the shorter overloads omit the attacker's position and the longer
		/// ones take it explicitly, so a square can be tested before moving.
		/// </summary>
		bool GetIsWithinAttackRange(IBattleTroopState attacker, Vector2Int defenderPosition, DamageType type);

		bool GetIsWithinAttackRange(IBattleTroopState attacker, Vector2Int attackerPosition, Vector2Int defenderPosition, DamageType type);

		bool GetIsWithinDeadlyRange(IBattleTroopState attacker, Vector2Int defenderPosition, DamageType type);

		bool GetIsWithinDeadlyRange(IBattleTroopState attacker, Vector2Int attackPosition, Vector2Int defenderPosition, DamageType type);

		/// <summary>
		/// The blocking square comes back through a nullable out value, so check HasValue before
		/// reading it. One overload works from troop ids, the other from explicit positions.
		/// </summary>
		bool IsShotBlocked(int attackingTroopId, int defendingTroopId, out Vector2Int? blockingPosition);

		bool IsShotBlocked(IBattleTroopState attacker, Vector2Int attackerPosition, Vector2Int targetPosition, out Vector2Int? blockingPosition);

		void Clear();

        void Add(IBattleTroopState troop);

		void Remove(int id);

        void UpdatePosition(int troopId, Vector2Int newPosition);

        /// <summary>
        /// Batch form of UpdatePosition, taking (troopId, newPosition) tuples.
        /// </summary>
        void UpdatePositions(IEnumerable<(int troopId, Vector2Int newPosition)> updates);

        void ResetDynamicMapCache();
    }
}
