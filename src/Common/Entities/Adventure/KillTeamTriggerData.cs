/*
 * Queues a KillTeamCommand request for either the team that fired the trigger or a configured
 * starting team.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class KillTeamTriggerData
    {
        [LevelEditor("DataTypes/KillTeamTriggerData/SameAsTrigger", profile: ContentProfileType.SongsLevelEditor)]
        public bool sameTeamAsTriggerSource;

        [LevelEditor("DataTypes/KillTeamTriggerData/Team", profile: ContentProfileType.SongsLevelEditor)]
        [LevelEditorShowIf(nameof(sameTeamAsTriggerSource), false)]
        public StartingTeamInfo teamToKill = new StartingTeamInfo();

        public void Trigger(ICommonAdventureFacade facade, TriggeredCommandsContainer commandContainer, int sourceTeamId)
        {
            // Unclaimed cannot be a target, so the error is logged and nothing is queued. When
            // sameTeamAsTriggerSource is set, teamToKill is ignored and this check passes.
            if (!sameTeamAsTriggerSource && teamToKill.Team == StartingTeamType.Unclaimed)
            {
                UnityEngine.Debug.LogError("Cannot kill StartingTeamType.Unclaimed");
                return;
            }

            var teamId = sourceTeamId;

            if (!sameTeamAsTriggerSource)
            {
                // When no team matches the starting team, the request carries -1 as the team id.
                teamId = facade.Teams.Get(teamToKill.Team)?.Id ?? -1;
            }

            var request = new KillTeamCommand.Request(teamId);

            commandContainer.QueueRequest(request);
        }
    }
}
