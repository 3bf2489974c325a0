/*
 * Works out which extra troops and map entities an attack splashes onto, and builds the damage and
 * retaliation requests that follow. GetSplashTargets reads the attacker's bacterias to choose one
 * of three splash shapes. It gets the hex positions from GetSweepSplashPositions,
 * GetFlameSplashPositions or GetBarrageSplashPositions, then filters the troops and map entities
 * found on those hexes. CreateSplashDamage and TryCreateSplashDamage turn each filtered target
 * into a damage request using the facade's damage calculation. TryCreateRetaliation decides from
 * Quickdraw whether a defender answers in a given call. All members are static and keep no state
 * between calls.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public static class BattleAttackUtilities
    {
        /// <summary>
        /// Both out lists are always created, so callers get empty lists rather than null when the
        /// attacker has no splash bacteria or the damage type doesn't match.
        /// </summary>
        public static void GetSplashTargets(ICommonBattleFacade facade, IBattleTroopState attacker, Vector2Int initialTargetPosition, DamageType originalTargetDamageType, out List<IBattleTroopState> troopSplashTargets, out List<IMapEntity> mapEntitySplashTargets)
        {
            troopSplashTargets = new List<IBattleTroopState>();
            mapEntitySplashTargets = new List<IMapEntity>();

            bool hasSweepingStrikes = false;
            bool hasSelfImmolation = false;
            bool hasBarrageOfArrows = false;
            // Scans every bacteria once. A troop holding several of the three splash bacterias
            // still gets only one shape, picked by the if chain below.
            for (int i = 0; i < attacker.Bacterias.Count; i++)
            {
                BacteriaReference bacteria = attacker.Bacterias[i];
                hasSweepingStrikes |= bacteria.BacteriaType == BacteriaTypes.SweepingStrikes;
                hasSelfImmolation |= bacteria.BacteriaType == BacteriaTypes.Burn;
                hasBarrageOfArrows |= bacteria.BacteriaType == BacteriaTypes.BarrageOfArrows;
            }

            bool canAffectAllies;
            IEnumerable<Vector2Int> splashPositions;
            // The order sets precedence: Sweeping Strikes beats Burn for melee, and Barrage of
            // Arrows applies only to ranged hits. Sweep is the only shape that spares the
            // attacker's own team.
            if(hasSweepingStrikes && originalTargetDamageType == DamageType.Melee)
            {
                canAffectAllies = false;
                splashPositions = GetSweepSplashPositions(attacker.Position, initialTargetPosition);
            }
            else if(hasSelfImmolation && originalTargetDamageType == DamageType.Melee)
            {
                canAffectAllies = true;
                // GetFlameSplashPositions returns an array rather than yielding, so an unsupported
                // attack distance throws here, before any target is collected.
                splashPositions = GetFlameSplashPositions(attacker.Position, initialTargetPosition, facade.Level);
            }
            else if(hasBarrageOfArrows && originalTargetDamageType == DamageType.Ranged)
            {
                canAffectAllies = true;
                splashPositions = GetBarrageSplashPositions(initialTargetPosition);
            }
            else
            {
                return;
            }


            foreach (Vector2Int position in splashPositions)
            {
                // Melee splash hexes the attacker couldn't reach by elevation are skipped, while
                // ranged splash ignores elevation.
                if (originalTargetDamageType == DamageType.Melee && !BattleCalculator.ElevationAllowsMeleeAttacks(attacker.Position, position, facade.Level))
                {
                    continue;
                }

                // Lookups use the current team's id, not the attacker's team id. A troop that
                // can't be attacked is dropped even when it sits on a splash hex.
                var troopTarget = facade.Troops.GetAtPoint(facade.Teams.Current.Id, position);
                if (troopTarget != null && troopTarget.GetCanBeAttacked())
                {
                    if (canAffectAllies || attacker.TeamId != troopTarget.TeamId)
                    {
                        troopSplashTargets.Add(troopTarget);
                    }
                }

                // The same hex is also checked for a map entity, so one position can add both a
                // troop and an entity. Entities need both a health and an attackable component,
                // and no team check is applied to them.
                var mapEntityTarget = facade.MapEntities.GetAt(facade.Teams.Current.Id, position);
                if (mapEntityTarget != null && 
                    mapEntityTarget.HasComponent<IHealthComponent>() &&
                    mapEntityTarget.HasComponent<IBattleAttackableComponent>())
                {
                    mapEntitySplashTargets.Add(mapEntityTarget);
                }
            }
        }

        /// <summary>
        /// Returns two hexes for a sideways hit. Example: attacker (4,4) and target (5,4) give
        /// deltaX 1, xOffset -1 and yOffset 0, so the result is (4,3) and (4,5). With attacker
        /// (4,3) and target (5,3), yOffset becomes 1 and the result is (5,2) and (5,4).
        /// </summary>
        public static IEnumerable<Vector2Int> GetSweepSplashPositions(Vector2Int attackerPosition, Vector2Int initialTargetPosition)
        {
            int originalTargetDeltaX = initialTargetPosition.x - attackerPosition.x;
            if (initialTargetPosition.y - attackerPosition.y == 0)
            {
                //Same row, sideways attack
                int yOffset = initialTargetPosition.y % 2;
                int xOffset = originalTargetDeltaX > 0 ? -1 : 0;

                return new[]
                {
                    new Vector2Int(initialTargetPosition.x + yOffset + xOffset, initialTargetPosition.y - 1),
                    new Vector2Int(initialTargetPosition.x + yOffset + xOffset, initialTargetPosition.y + 1)
                };
            }
            else
            {
                //Different row, diagonal attack
                bool even = attackerPosition.y % 2 == originalTargetDeltaX;
                // even compares the attacker's row parity directly with deltaX, so it is true only
                // when deltaX equals y % 2. Example: attacker (3,2) and target (3,3) give 0 == 0,
                // so the hexes are (4,2) beside the attacker and (2,3) beside the target.
                return new[]
                {
                    new Vector2Int(attackerPosition.x + (even ? 1 : -1), attackerPosition.y),
                    new Vector2Int(initialTargetPosition.x + (even ? -1 : 1), initialTargetPosition.y)
                };
            }
        }

        public static IEnumerable<Vector2Int> GetFlameSplashPositions(Vector2Int attackerPosition, Vector2Int initialTargetPosition, ICommonBattleLevelFacade levelFacade)
        {
            // Distance 1 splashes the single hex given by Opposite, and distance 2 uses the
            // attacker's neighbouring hexes towards the target. Any other distance throws
            // ArgumentException.
            int attackDistance = levelFacade.Distance(attackerPosition, initialTargetPosition);
            switch (attackDistance)
            {
                case 1:
                    return new[] { levelFacade.Opposite(attackerPosition, initialTargetPosition) };
                case 2:
                    return attackerPosition.GetNeighboringHexesTowards(initialTargetPosition);
                default:
                    throw new System.ArgumentException($"Flame attacks not supported for attacks at distance {attackDistance}");
            }
        }

        public static IEnumerable<Vector2Int> GetBarrageSplashPositions(Vector2Int initialTargetPosition)
        {
            // Barrage splashes onto the neighbours of the target hex as returned by
            // GetNeighbourHexes.
            return initialTargetPosition.GetNeighbourHexes();
        }

        public static bool TryCreateRetaliation(IBattleTroopState attacker, IBattleTroopState defender, bool shouldBeQuick, bool allowFriendlyFire, out RetaliateBattleTroopCommand.Request retaliationRequest)
        {
            // A request is made when the defender's Quickdraw status matches shouldBeQuick. With
            // true, only Quickdraw defenders get a request; with false, only those without it.
            // Nothing here checks range, health or team, and allowFriendlyFire is just passed on.
            if (defender.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.Quickdraw) == shouldBeQuick)
            {
                retaliationRequest = new RetaliateBattleTroopCommand.Request(defender.Id, attacker.Id, allowFriendlyFire);
                return true;
            }
            else
            {
                retaliationRequest = null;
                return false;
            }
        }

        public static DamageBattleTroopCommand.Request CreateSplashDamage(IBattleTroopState attacker, IBattleTroopState target, DamageType initialDamageType, ICommonBattleFacade battleFacade)
        {
            // Damage is calculated with the original attack's damage type, so splash goes through
            // the same attacker-versus-target calculation as a direct hit of that type.
            var damageResult = battleFacade.Troops.CalculateDamage(attacker, target, initialDamageType);

            return new DamageBattleTroopCommand.Request(target.Id, damageResult.Damage, initialDamageType, attacker.Id, true);
        }

        public static bool TryCreateSplashDamage(IBattleTroopState attacker, IMapEntity target, DamageType initialAttackType, ICommonBattleFacade battleFacade, out DamageBattleMapEntityCommand.Request damageRequest)
        {
            // Only a target with a health component at zero or below is rejected. An entity with
            // no health component still gets a request.
            if (target.TryGetComponent(out IHealthComponent healthComponent) && healthComponent.HealthLeft <= 0)
            {
                Debug.LogWarning("Target is already dead");
                damageRequest = null;
                return false;
            }

            var damageResult = battleFacade.Troops.CalculateDamage(attacker, target, initialAttackType);

            // The argument order differs from the troop request: here the attacker id comes before
            // the damage type.
            damageRequest = new DamageBattleMapEntityCommand.Request(target.Id, damageResult.Damage, attacker.Id, initialAttackType, true);
            return true;
        }
    }
}
