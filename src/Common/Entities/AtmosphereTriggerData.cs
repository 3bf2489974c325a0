/*
 * Editor data for a weather trigger that, when fired, queues a ChangeWeatherCommand request into
 * the triggered commands container. The affects field picks the Offset or Overlay change type, and
 * type decides the condition. Add sums these values onto the map's atmosphere offset condition,
 * Set uses them as given, and Clear zeroes all four. The four values are hidden in the editor when
 * type is Clear, since that case ignores them.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class AtmosphereTriggerData
    {
        [LevelEditor("LevelEditor/Atmosphere/Affects")] public AtmosphereTriggerDataAffect affects;
        [LevelEditor("LevelEditor/Atmosphere/Type")] public AtmosphereTriggerDataType type;
        [LevelEditor("LevelEditor/Atmosphere/Time"), LevelEditorHideIf("type", AtmosphereTriggerDataType.Clear)]public float time;
        [LevelEditor("LevelEditor/Atmosphere/Wind"), LevelEditorHideIf("type", AtmosphereTriggerDataType.Clear)]public float wind;
        [LevelEditor("LevelEditor/Atmosphere/Rain"), LevelEditorHideIf("type", AtmosphereTriggerDataType.Clear)]public float rain;
        [LevelEditor("LevelEditor/Atmosphere/Thunder"), LevelEditorHideIf("type", AtmosphereTriggerDataType.Clear)]public float thunder;

        public void Trigger(ICommonAdventureFacade adventureFacade, Adventure.TriggeredCommandsContainer commandsContainer)
        {
            commandsContainer.QueueRequest(new Adventure.ChangeWeatherCommand.Request
            {
                Type = affects == AtmosphereTriggerDataAffect.Offset ? Adventure.ChangeWeatherCommand.ChangeWeatherType.Offset : Adventure.ChangeWeatherCommand.ChangeWeatherType.Overlay,
                Condition = GetCondition(adventureFacade)
            });
        }

        private AtmosphereCondition GetCondition(ICommonAdventureFacade adventureFacade)
        {
            switch (type)
            {
                case AtmosphereTriggerDataType.Add:
                    var map = adventureFacade.Level.GetMap();
                    var condition = map.Metadata.AtmosphereOffsetCondition;
                    // Each channel is added independently; for example, a map offset time of 0.2
                    // plus a time of 0.3 gives 0.5.
                    return new AtmosphereCondition(condition.time + time, condition.wind + wind,
                        condition.rain + rain, condition.thunder + thunder);
                case AtmosphereTriggerDataType.Set:
                    return new AtmosphereCondition(time, wind, rain, thunder);
                case AtmosphereTriggerDataType.Clear:
                    return new AtmosphereCondition(0.0f, 0.0f, 0.0f, 0.0f);
                default:
                    // Any type outside Add, Set and Clear throws, so a new enum member needs a
                    // case here.
                    throw new NotImplementedException($"Missing implementation for {type}");
            }
        }
    }
}
