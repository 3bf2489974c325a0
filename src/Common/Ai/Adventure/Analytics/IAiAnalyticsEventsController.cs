/*
 * Reports one AI team's turn with its round number and elapsed time.
 */
using SongsOfConquest.Common.Gamestate;
using System;

namespace SongsOfConquest.Common.Ai.Adventure.Analytics
{
	public interface IAiAnalyticsEventsController
	{
		void TurnReport(ITeamState team, int roundNumber, TimeSpan elapsedTurnTime);
	}
}
