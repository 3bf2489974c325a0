/*
 * Turns a battle map entity into an explosive: when the entity it is attached to reaches zero
 * health, every neighbouring hex is hit. A troop standing on a neighbouring hex is hit first.
 * Otherwise a different map entity there that still has health is hit. Both hits are queued as
 * requests on the bacteria change set instead of being applied directly. The bacteria adds no
 * modifiers, so its modifier methods and its adventure handler do nothing.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Server.Battle;
using System;
using System.Collections.Generic;
using UnityEngine;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public class ExplosiveBarrelBacteria : AbstractBacteria
    {
        /// <summary>
        /// Supplies the troop and map-entity lookups, the current team, and the round number for
        /// this bacteria.
        /// </summary>
        private IServerBattleFacade _battleFacade;

        public ExplosiveBarrelBacteria(IServerBattleFacade battleFacade)
        {
            _battleFacade = battleFacade;
        }

        /// <summary>
        /// Null when the owner is not a map entity; HandleInitialize rejects that case, so later
        /// handlers can use it directly.
        /// </summary>
        protected IMapEntityState MapEntity => RegisteredOwner as IMapEntityState;

        public override bool ContainsGlobals
        {
            get { return false; }
        }

        public override bool IsBasedOnDynamicData
        {
            get { return false; }
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            // Only damage to map entities is handled here; every other battle event is ignored.
            if (type == BacteriaBattleEventType.BattleMapEntityDamaged)
            {
                DamageBattleMapEntityCommand.Response dmg = (DamageBattleMapEntityCommand.Response)args;
                // The event fires for damage to any map entity, so the id check restricts the
                // explosion to this bacteria's own entity, and only once it has reached zero
                // health or below.
                if (dmg.Damage.HealthAfter <= 0 && MapEntity.Id == dmg.MapEntityId) 
                {
                    // The spell origin is kept through chains: a barrel destroyed by a Spell, or
                    // by a spell-triggered barrel, emits ExplosiveBarrelViaSpell, and anything
                    // else emits ExplosiveBarrel.
                    DamageType damageType = dmg.Damage.Type == DamageType.Spell || dmg.Damage.Type == DamageType.ExplosiveBarrelViaSpell  ? DamageType.ExplosiveBarrelViaSpell : DamageType.ExplosiveBarrel;
                    // Neighbours are computed from the destroyed entity's position on the hex
                    // grid.
                    List<Vector2Int> neighbours = MapEntity.Position.GetNeighbourHexes();
                    foreach (var pos in neighbours)
                    {
                        // Lookups are made from the perspective of the current team's id.
                        IBattleTroopState troop =
                            _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, pos);
                        if (troop != null)
                        {
                            BacteriaSystemChangeSet.AddRequest(new DamageBattleTroopCommand.Request(
                                troop.Id, 100, damageType, -1, true));
                            // A troop on a hex takes precedence, so a map entity on that same hex
                            // is not also hit.
                            continue;
                        }

                        IMapEntity mapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, pos);
                        // Skipping the exploding entity itself and entities already at zero health
                        // avoids queuing damage for things that are already destroyed.
                        if (mapEntity != null && mapEntity.Id != MapEntity.Id &&
                            mapEntity.GetComponent<IHealthComponent>().HealthLeft > 0)
                        {
                            BacteriaSystemChangeSet.AddRequest(new DamageBattleMapEntityCommand.Request(
                                mapEntity.Id, 100, -1, damageType, true));
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throwing here makes attaching this bacteria to a non-map-entity owner fail at
        /// initialization and not later during an event.
        /// </summary>
        protected override void HandleInitialize()
        {
            if (MapEntity == null)
            {
                throw new InvalidOperationException(
                    "Cannot add bacteria on something else than a IMapEntity. " + "Invalid Type:" +
                    RegisteredOwner.GetType().FullName);
            }
        }

        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args)
        {
            
        }

        public override void ApplyGlobalModifiers()
        {
            
        }

        public override void ApplyInheritanceModifiers()
        {
            
        }

        public override void RemoveAllModifiers()
        {
            
        }

        protected override int GetCurrentRoundNumber()
        {
            // Rounds are counted on the battle queue's timeline.
            return _battleFacade.Queue.CurrentRound;
        }

        protected override int GetTeamIdForOwner()
        {
            return _battleFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }
    }
}
