/*
 * Removes commanders by queuing one RemoveCommanderCommand request each, forwarding Kill and
 * DropArtifacts. Trigger picks targets in one of three ways: the commander that interacted, every
 * commander matching CommanderToRemove when the team is Unclaimed, or matching commanders on the
 * configured team only. The local RemoveCommander builds and queues each request.
 */
using System;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class RemoveCommanderTriggerData
    {
        [LevelEditor("DataTypes/RemoveCommanderTriggerData/Commander", profile: ContentProfileType.SongsLevelEditor)]
        [LevelEditorShowIf(nameof(SameCommanderThatTriggered), false)]
        public CommanderReference CommanderToRemove;

        [LevelEditor("DataTypes/RemoveCommanderTriggerData/SameCommanderThatTriggered", profile: ContentProfileType.SongsLevelEditor)]
        public bool SameCommanderThatTriggered = true;

        [LevelEditor("DataTypes/RemoveCommanderTriggerData/Team", profile: ContentProfileType.SongsLevelEditor)]
        [LevelEditorShowIf(nameof(SameCommanderThatTriggered), false)]
        public StartingTeamInfo TeamToRemoveFrom = new();

        [LevelEditor("DataTypes/RemoveCommanderTriggerData/Kill", profile: ContentProfileType.SongsLevelEditor)]
        public bool Kill;

        [LevelEditor("DataTypes/RemoveCommanderTriggerData/DropArtifacts", profile: ContentProfileType.SongsLevelEditor)]
        public bool DropArtifacts;

        public void Trigger(ICommonAdventureFacade adventureFacade, TriggeredCommandsContainer commandsContainer, RemoveCommanderTriggerData data, ICommanderState interactingCommander)
        {
            void RemoveCommander(int id)
            {
                var request = new RemoveCommanderCommand.Request(id, Kill, DropArtifacts);

                commandsContainer.QueueRequest(request);
            }

            // The branch is decided by the flag on the data argument, while the remaining settings
            // are read from this instance.
            if (data.SameCommanderThatTriggered)
            {
                RemoveCommander(interactingCommander.Id);
                return;
            }

            // Here Unclaimed widens the search to commanders of every team rather than meaning no
            // team.
            if (TeamToRemoveFrom.Team == StartingTeamType.Unclaimed)
            {
                adventureFacade.Commanders.All
                    .Where(x => x.Reference == CommanderToRemove)
                    .ForEach(x => RemoveCommander(x.Id));

                return;
            }

            // GetTeamId maps the configured starting team to a team id, and only that team's
            // commanders with a matching reference are removed.
            adventureFacade.Commanders.GetForTeam(TeamToRemoveFrom.GetTeamId()).Where(x => x.Reference == CommanderToRemove)
                .ForEach(x => RemoveCommander(x.Id));
        }
    }
}
