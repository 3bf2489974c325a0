/*
 * Per-team difficulty queries for the adventure map, layered on the per-difficulty settings this
 * interface extends. Capped random values and research purchases each come in two overloads, one
 * taking a team id and one taking an ITeamState.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai
{
	public interface IAiAdventureDifficultySettings : IAiDifficultySettings
	{
		int GetMovementModifier(int teamId);
		int GetViewRadiusModifier(int teamId);
		int GetCommanderLevelLimit(int teamId);
		bool CanBuildWalls(int teamId);
		bool CanUpgradeTowers(int teamId);
		bool CanBuyCommander(int teamId);
		int GetCappedRandomValue(int interactingTeam, MinMax amountMinMax);
		int GetCappedRandomValue(ITeamState team, MinMax amountMinMax);
		bool CanBuyResearch(int teamId, ResearchTypes research);
		bool CanBuyResearch(ITeamState team, ResearchTypes research);
	}
}
