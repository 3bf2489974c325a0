/*
 * Teleports a team's chosen commanders to the commander that fired the trigger. Trigger asks
 * GetCommandersToGather for candidates by Type (none, all, the best one to three, or a named
 * list). It skips the triggering commander itself and any commander closer than MinDistance. It
 * then queues a TeleportCommanderCommand request for each remaining commander, with the triggering
 * commander's position as the destination and SuppressEffect forwarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class GatherCommandersTriggerData
    {
        // This is used by the LevelEditor.
        [LevelEditor("DataTypes/GatherCommandersTriggerData/MinDistanceFromTrigger", profile: ContentProfileType.SongsLevelEditor)]
        public int MinDistance = 5;

        public CampaignWielderTransferType Type = CampaignWielderTransferType.Top_1;

        /// <summary>
        /// Shown in the editor only when Type is Specific, the only case that reads this list.
        /// </summary>
        [LevelEditorShowIf(nameof(Type), CampaignWielderTransferType.Specific)]
        public List<CommanderReference> SpecificCommanders = new List<CommanderReference>();

        [LevelEditor("LevelEditor/Common/SuppressEffect", profile: ContentProfileType.SongsLevelEditor)]
        public bool SuppressEffect;

        public void Trigger(ICommonAdventureFacade facade, TriggeredCommandsContainer commandsContainer,  ICommanderState commander)
        {
            // Candidates come from the triggering commander's own team; ToArray evaluates the
            // selection once before the loop.
            var commandersToGather = GetCommandersToGather(facade, Type, commander.TeamId, SpecificCommanders).ToArray();
            if (!commandersToGather.Any())
            {
                return;
            }

            foreach (var commanderToGather in commandersToGather)
            {
                if (commanderToGather.Id == commander.Id)
                {
                    continue;
                }

                // Vector2Int.Distance is Euclidean. A commander offset by (3,4) is at 5.0, which
                // is not below 5, so it is gathered; one offset by (3,3) is at about 4.24 and
                // stays put.
                if(Vector2Int.Distance(commanderToGather.Position, commander.Position) < MinDistance)
                {
                    continue;
                }

                var request = new TeleportCommanderCommand.Request()
                {
                    CommanderId = commanderToGather.Id,
                    Source = TeleportSource.GatherWielders,
                    Location = commander.Position,
                    SuppressEffect = SuppressEffect
                };

                commandsContainer.QueueRequest(request);
            }
        }

        private static IEnumerable<ICommanderState> GetCommandersToGather(ICommonAdventureFacade facade, CampaignWielderTransferType type,
            int teamId, IEnumerable<CommanderReference> specificCommanders)
        {
            // Top_1 to Top_3 ask the facade for the best N commanders of the team, and an unknown
            // value throws rather than gathering nothing.
            return type switch
            {
                CampaignWielderTransferType.None => Array.Empty<ICommanderState>(),
                CampaignWielderTransferType.All => facade.Commanders.GetForTeam(teamId),
                CampaignWielderTransferType.Top_1 => facade.Commanders.GetBestForTeam(teamId, 1),
                CampaignWielderTransferType.Top_2 => facade.Commanders.GetBestForTeam(teamId, 2),
                CampaignWielderTransferType.Top_3 => facade.Commanders.GetBestForTeam(teamId, 3),
                CampaignWielderTransferType.Specific => facade.Commanders.GetSpecificForTeam(teamId, specificCommanders),
                _ => throw new NotImplementedException($"Missing implementation for {type}")
            };
        }
    }
}
