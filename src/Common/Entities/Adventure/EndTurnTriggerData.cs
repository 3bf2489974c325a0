/*
 * Marks teams as ready to end the turn. For each team in the current turn's round data, Trigger
 * queues a SetTeamAsReady request unless Type filters that team out or the team is already ready.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class EndTurnTriggerData
    {
        public enum EndTurnTriggerType
        {
            Default,
            PlayerOnly,
            AIOnly
        }

        public EndTurnTriggerType Type;

        public void Trigger(ICommonAdventureFacade facade, TriggeredCommandsContainer commandsContainer)
        {
            bool CanEndTurnForTeam(int teamId)
            {
                var team = facade.Teams.Get(teamId);
                // Default accepts every team, while PlayerOnly and AIOnly keep only human or AI
                // teams.
                return Type switch
                {
                    EndTurnTriggerType.PlayerOnly => team.IsHumanPlayer(),
                    EndTurnTriggerType.AIOnly => team.IsAiPlayer(),
                    _ => true
                };
            }

            foreach (var roundData in facade.Teams.GetCurrentTurn().Teams)
            {
                // Skipping teams that are already ready keeps a repeated firing from queuing
                // duplicate requests.
                if (!CanEndTurnForTeam(roundData.TeamId) || roundData.IsReadyToEndTurn)
                {
                    continue;
                }

                commandsContainer.QueueRequest(new UpdateRoundDataCommand.Request(roundData.TeamId, UpdateRoundDataAction.SetTeamAsReady));
            }
        }
    }
}
