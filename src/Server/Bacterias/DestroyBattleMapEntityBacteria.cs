/*
 * Battle version of the destroy-map-entity bacteria. With the StepOnto condition, it watches troop
 * movement events and self-destructs when any troop path or landing position touches the owning
 * entity's tile. Destruction itself is only requested: disabling queues a flag-for-destruction
 * command in the change set. Round and team lookups go through the battle facade.
 */
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias
{
    public class DestroyBattleMapEntityBacteria : AbstractDestroyMapEntityBacteria
    {
        private IServerBattleFacade _facade;
        /// <summary>
        /// Chooses which trigger applies. Only StepOnto is handled in this class, so with any other
        /// value the entity is never destroyed by movement here.
        /// </summary>
        private DestroyMapEntityBacteriaInstaller.Condition _destroyCondition;

        public DestroyBattleMapEntityBacteria(IServerBattleFacade facade, DestroyMapEntityBacteriaInstaller.Condition destroyCondition)
        {
            _facade = facade;
            _destroyCondition = destroyCondition;
        }

        protected override int GetCurrentRoundNumber()
        {
            return _facade.Queue.CurrentRound;
        }

        protected override void DestroyMapEntity(int entityId)
        {
            // The entity is flagged through a queued request, not removed directly.
            BacteriaSystemChangeSet.AddRequest(new FlagBattleMapEntityForDestructionCommand.Request(entityId));
        }

        protected override int GetTeamIdForOwner()
        {
            return _facade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            // Every battle event is ignored unless the condition is StepOnto.
            if (_destroyCondition != DestroyMapEntityBacteriaInstaller.Condition.StepOnto)
            {
                return;
            }
            
            // The owner must be an IMapEntityState; the cast throws otherwise. Its current
            // position is compared against each event's positions.
            var currentPos = ((IMapEntityState)RegisteredOwner).Position;
            switch (type)
            {
                case BacteriaBattleEventType.BattleTroopMoved:
                {
                    // Moves compare x and y of every path point, so passing over the tile counts
                    // as well as stopping on it.
                    if (((MoveBattleTroopCommand.Response)args).Path.Any(point => currentPos.x == point.point.x && currentPos.y == point.point.y))
                    {
                        SelfDestruct();
                    }
                    break;
                }
                case BacteriaBattleEventType.BattleTroopTeleported:
                {
                    // Teleports only count where a troop lands, since the positions it leaves are
                    // not checked.
                    if (((TeleportBattleTroopCommand.Response)args).Entries.Any(entry => entry.NewPosition == currentPos))
                    {
                        SelfDestruct();
                    }
                    break;
                }
                case BacteriaBattleEventType.BattleTroopPushed:
                {
                    // Push and bull rush paths both trigger on any step that equals the entity's
                    // position.
                    if (((PushBattleTroopCommand.Response)args).Path.Any(p => p == currentPos))
                    {
                        SelfDestruct();
                    }

                    break;
                }
                case BacteriaBattleEventType.BattleTroopBurrowedUp:
                {
                    // For burrowing up, the event argument is the troop state itself, and only its
                    // final position is checked.
                    if (((IBattleTroopState)args).Position == currentPos)
                    {
                        SelfDestruct();
                    }

                    break;
                }
                case BacteriaBattleEventType.BattleTroopBullRushed:
                {
                    if (((BullRushCommand.Response)args).Path.Any(p => p == currentPos))
                    {
                        SelfDestruct();
                    }

                    break;
                }
            }
        }
    }
}
