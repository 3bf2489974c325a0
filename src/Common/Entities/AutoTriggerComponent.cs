/*
 * Blueprint and editor data for auto triggers, which the server tries on a timer for teams in
 * their turn. Besides the identifier, delay, criteria and trigger list, the data holds repeat
 * settings. New instances start with one Message entry.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Entities
{
    public class AutoTriggerComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new AutoTriggerComponentOverridableData();
        }

        #region Properties

        public override Type ServerComponentType => typeof(ServerAutoTriggerComponent);
        public override Type ClientComponentType => typeof(ClientAutoTriggerComponent);

        public override int Priority => 0;

        #endregion
    }

    [Serializable]
    public class AutoTriggerComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/Identifier")] public string TriggerIdentifier = string.Empty;
        [LevelEditor("LevelEditor/Trigger/Delay")] public int Delay;
        [LevelEditor("LevelEditor/Trigger/RepeatRate")] public int RepeatRate;
        [LevelEditor("LevelEditor/Trigger/OneShot")] public bool OneShot;
        /// <summary>
        /// Runtime state with no editor attribute: it is set to RepeatRate after each firing and
        /// lowered by one each new round.
        /// </summary>
        public int TurnsUntilRepeat;
        [LevelEditor("LevelEditor/GameCriteria")] public GameCriteriaCollection Criteria = new();
        [LevelEditor("LevelEditor/Trigger/Data"), ProfanityFiltered]
        public System.Collections.Generic.List<TriggerData> TriggerData = new () { new TriggerData { Type = TriggerType.Message } };
    }
}
