/*
 * Classifies a team as neutral, AI or human from its faction index and AI mode, treating null as
 * none of these, and derives the team's game phase from its last recorded round.
 */
using Fennelia.GameConfig;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
	public static class TeamStateExtensions
	{
		public static bool GetIsNeutral(this ITeamState state)
		{
			return state != null && state.FactionIndex == 0;
		}

		public static bool IsAiPlayer(this ITeamState state)
		{
			return state != null && !state.GetIsNeutral() && state.AiMode != AiMode.Off;
		}

		public static bool IsHumanPlayer(this ITeamState state)
		{
			return state != null && !state.GetIsNeutral() && state.AiMode == AiMode.Off;
		}

		public static GamePhase CalculateGamePhase(this ITeamState team)
		{
			// Each phase's round threshold comes from the config key ai.gamePhaseTurns.<phase>,
			// falling back to the phase's numeric value times 10.
			int CheckPhase(GamePhase phase)
			{
				return GameConfigSingleton.Instance.GetValue($"ai.gamePhaseTurns.{phase.ToString()}", ((int)phase * 10));
			}
			
			int numTurns = team.Statistics.GetLastRound();

			// Checked from the latest phase down, so the first threshold reached wins; e.g. with
			// thresholds 50 for VeryLate and 40 for Late, round 45 fails this check and returns
			// Late.
			if (numTurns >= CheckPhase(GamePhase.VeryLate))
				return GamePhase.VeryLate;

			if (numTurns >= CheckPhase(GamePhase.Late))
				return GamePhase.Late;

			if (numTurns >= CheckPhase(GamePhase.Mid))
				return GamePhase.Mid;

			if (numTurns >= CheckPhase(GamePhase.Early))
				return GamePhase.Early;

			if (numTurns >= CheckPhase(GamePhase.Start))
				return GamePhase.Start;

			// Reached only when the last round is below Start's threshold, including a team with
			// no recorded rounds if that threshold is above 0.
			return GamePhase.None;
		}
	}
}
