/*
 * Raises an AI turn report: it packs the team, the round, the elapsed turn time and the team's
 * game phase into a payload and hands it to the current subscriber.
 */
using System;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Analytics
{
    public class AiAnalyticsEvents : IAiAnalyticsEventsController, IAiAnalyticsEvents
    {
        public Action<AiTurnReportPayload> OnTurnReport { get; set; }
        
        public void TurnReport(ITeamState team, int roundNumber, TimeSpan elapsedTurnTime)
        {
            // The game phase is computed when the report is made, and the null-conditional call
            // makes reporting do nothing while no handler is set.
            OnTurnReport?.Invoke(new AiTurnReportPayload(team, roundNumber, elapsedTurnTime, team.CalculateGamePhase()));
        }
    }
}
