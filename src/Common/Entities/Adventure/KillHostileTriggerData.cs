/*
 * Removes the hostile commanders tied to Reference. Every commander whose map-editor identifier
 * matches the reference name gets one RemoveCommanderCommand request carrying Kill and
 * DropArtifacts.
 */
using System;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class KillHostileTriggerData
    {
        [LevelEditor("DataTypes/KillHostileTriggerData/Reference", profile: ContentProfileType.SongsLevelEditor)]
        public HostileReference Reference;

        /// <summary>
        /// This field and the next reuse the editor label keys of RemoveCommanderTriggerData.
        /// </summary>
        [LevelEditor("DataTypes/RemoveCommanderTriggerData/Kill", profile: ContentProfileType.SongsLevelEditor)]
        public bool Kill = false;

        [LevelEditor("DataTypes/RemoveCommanderTriggerData/DropArtifacts", profile: ContentProfileType.SongsLevelEditor)]
        public bool DropArtifacts;

        public void Trigger(TriggeredCommandsContainer commandsContainer, Gamestate.ICommonAdventureFacade adventureFacade)
        {
            // The "NoReference" name marks an unset reference, and nothing is queued then.
            if (Reference.name == "NoReference")
            {
                return;
            }

            adventureFacade.Commanders.All.Where(x => x.MapEditorIdentifier == Reference.name)
                .Select(x => new RemoveCommanderCommand.Request(x.Id, Kill, DropArtifacts))
                .ForEach(commandsContainer.QueueRequest);
        }
    }
}
