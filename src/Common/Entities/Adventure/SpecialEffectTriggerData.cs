/*
 * Plays a special effect of Type at locations chosen by Mode. Trigger resolves a map position from
 * the trigger container or the facade: the interacting commander, the trigger's own commander and
 * entity, a named waypoint, or the story actor nearest the interactor. It hands each position to
 * the local PlaySpecialEffect, which queues one request. Any lookup that finds nothing is skipped
 * without error, and an unknown Mode does nothing.
 */
using System;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class SpecialEffectTriggerData
    {
        public AdventureSpecialEffectType Type;
        public SpecialEffectTriggerMode Mode;

        [LevelEditorShowIf(nameof(Mode), SpecialEffectTriggerMode.AtWaypoint)]
        public WaypointReference Waypoint;

        public void Trigger(TriggeredCommandsContainer commandsContainer, ICommonAdventureFacade facade, TriggerContainer triggerContainer)
        {
            switch (Mode)
            {
                case SpecialEffectTriggerMode.AtTriggeringWielder:
                {
                    // The interactor id is looked up as a commander; if no commander is returned,
                    // nothing plays.
                    var triggeringCommander = facade.Commanders.Get(triggerContainer.interactorData.InteractorId);
                    if (triggeringCommander != null)
                    {
                        PlaySpecialEffect(triggeringCommander.Position);
                    }
                    break;
                }
                // Both checks run, so a trigger holding both commander and entity data plays the
                // effect twice, once at each position.
                case SpecialEffectTriggerMode.AtTrigger:
                    if (triggerContainer.commanderData != null)
                    {
                        PlaySpecialEffect(triggerContainer.commanderData.Position);
                    }

                    if (triggerContainer.entityData != null)
                    {
                        var mapEntity = facade.MapEntities.Get(triggerContainer.entityData.MapEntityId);
                        if (mapEntity != null)
                        {
                            PlaySpecialEffect(mapEntity.Position);
                        }
                    }

                    break;
                case SpecialEffectTriggerMode.AtWaypoint:
                {
                    // Waypoint is resolved by name, and an unknown name plays nothing.
                    if (facade.MapEntities.TryGetWaypoint(Waypoint.name, out var point))
                    {
                        PlaySpecialEffect(point);
                    }

                    break;
                }
                case SpecialEffectTriggerMode.AtNearestStoryActor:
                {
                    // The false argument is passed unchanged to GetNearestStoryActor.
                    var storyActor = facade.GetNearestStoryActor(triggerContainer.interactorData.InteractorId, false);
                    if (storyActor != null)
                    {
                        PlaySpecialEffect(storyActor.Position);
                    }
                    break;
                }
                default:
                    return;
            }

            void PlaySpecialEffect(UnityEngine.Vector2Int location)
            {
                // Type is sent as a ushort, so effect values must fit in 0 to 65535.
                commandsContainer.QueueRequest(new PlaySpecialEffectCommand.Request()
                {
                    Type = (ushort) Type,
                    Location = location
                });
            }
        }
    }
}
