/*
 * Serializable settings for a story-objective trigger: the command to run, the objective's
 * identifier, display name, group and optional flag, an optional map location, and its progress.
 * Type decides which progress fields the level editor shows: Simple shows only Complete, and any
 * other type shows CurrentValue and MaxValue instead.
 */
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.LevelEditor;
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class StoryObjectiveTriggerData
    {
        public StoryObjectiveCommand.StoryObjectiveCommandType CommandType;
        public String Identifier;
        public String DisplayName;
        public String ObjectiveGroup;
        public Boolean Optional;

        public Boolean HasLocation;
        /// <summary>
        /// Location appears in the level editor only while HasLocation is true.
        /// </summary>
        [LevelEditorShowIf("HasLocation", true)]
        public Vector2Int Location;

        public StoryObjectiveTriggerDataType Type;
        public Boolean ShowEffects = true;

        [LevelEditorShowIf("Type", StoryObjectiveTriggerDataType.Simple)]
        public Boolean Complete;

        [LevelEditorHideIf("Type", StoryObjectiveTriggerDataType.Simple)]
        public Int32 CurrentValue;
        [LevelEditorHideIf("Type", StoryObjectiveTriggerDataType.Simple)]
        public Int32 MaxValue;
    }
}
