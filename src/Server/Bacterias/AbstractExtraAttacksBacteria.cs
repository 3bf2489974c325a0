/*
 * Base for battle bacteria that let a troop strike additional tiles. PerformAttackOnPosition picks
 * what stands on a tile: a troop first, and otherwise an attackable map entity. The private
 * helpers then compute damage and add damage requests, and retaliation requests for melee, to the
 * bacteria change set instead of applying them at once.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using System.Linq;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Map;

namespace SongsOfConquest.Server.Bacterias
{
    public abstract class AbstractExtraAttacksBacteria : AbstractBattleTroopBacteria
    {
        protected AbstractExtraAttacksBacteria(IServerBattleFacade battleFacade) : base(battleFacade)
        {
        }

        protected void PerformAttackOnPosition(Vector2Int position, DamageType initialAttackType, bool allowFriendlyFire)
        {
            // Melee extra hits obey the same elevation rule as normal melee; other damage types
            // skip this check.
            if (initialAttackType == DamageType.Melee && !BattleCalculator.ElevationAllowsMeleeAttacks(BattleTroop.Position, position, _battleFacade.Level)) 
            {
                return;
            }

            // A troop on the tile takes precedence. Once one is found the method returns, so a map
            // entity on the same tile is never hit, even when the troop is spared.
            var enemyTroop = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, position);
            if (enemyTroop != null)
            {
                // Without friendly fire, only troops of another team are hit.
                if (!allowFriendlyFire)
                {
                    if (BattleTroop.TeamId != enemyTroop.TeamId)
                    {
                        PerformAttackOnTroop(enemyTroop, initialAttackType);
                    }
                }
                else
                {
                    PerformAttackOnTroop(enemyTroop, initialAttackType);
                }
      
                return;
            }

            var enemyMapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id,position);
            if (enemyMapEntity != null)
            {
                // An entity must have both health and battle-attackable components to be hit;
                // anything else on the tile is ignored.
                if (enemyMapEntity.HasComponent<IHealthComponent>() && enemyMapEntity.HasComponent<IBattleAttackableComponent>())
                {
                    PerformAttackOnMapEntity(enemyMapEntity, initialAttackType);
                }
            }
        }

        private void PerformAttackOnTroop(IBattleTroopState target, DamageType initialAttackType)
        {   
            // A troop that cannot be attacked is skipped before damage is calculated, so no
            // requests are queued for it.
            if (!target.GetCanBeAttacked()) {
                return;
            }

            var damageResult = _battleFacade.Troops.CalculateDamage (BattleTroop, target, initialAttackType, true);
            var damageBattleTroopRequest = new Common.Battle.DamageBattleTroopCommand.Request(target.Id, damageResult.Damage, initialAttackType, BattleTroop.Id, true);
            var retaliateBattleTroopRequest = new Common.Battle.RetaliateBattleTroopCommand.Request(target.Id, BattleTroop.Id);

            // Melee hits bring a retaliation request; other attack types queue damage alone.
            if (initialAttackType == DamageType.Melee) {
                var targetBacterias = target.Bacterias;
                // Against a SharedFtDamage target, the retaliation request is added before the
                // damage request; otherwise damage comes first.
                if (targetBacterias.Any(x => x.BacteriaType == BacteriaTypes.SharedFtDamage))
                {
                    BacteriaSystemChangeSet.AddRequest(retaliateBattleTroopRequest);
                    BacteriaSystemChangeSet.AddRequest(damageBattleTroopRequest);
                    return;
                }

                BacteriaSystemChangeSet.AddRequest(damageBattleTroopRequest);
                BacteriaSystemChangeSet.AddRequest(retaliateBattleTroopRequest);
            } else {
                BacteriaSystemChangeSet.AddRequest(damageBattleTroopRequest);
            }
        }

        private void PerformAttackOnMapEntity(IMapEntity target, DamageType initialAttackType)
        {
            var damageResult = _battleFacade.Troops.CalculateDamage(BattleTroop, target, initialAttackType, true);
            // Map entities take damage without any retaliation request.
            var damageBattleMapEntityRequest = new Common.Entities.Battle.DamageBattleMapEntityCommand.Request(target.Id, damageResult.Damage, BattleTroop.Id, initialAttackType, true);

            BacteriaSystemChangeSet.AddRequest(damageBattleMapEntityRequest);
        }
    }
}
