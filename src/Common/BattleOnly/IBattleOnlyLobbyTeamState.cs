/*
 * Declares one battle-only lobby team: its id, name, faction index, AI mode and difficulty,
 * commander, troop array, and whether placements have been set. Every member has a setter, so
 * callers edit the team in place.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Troop;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IBattleOnlyLobbyTeamState
	{
		int Id { get; set; }

		string Name { get; set; }

		int FactionIndex { get; set; }

		Ai.AiMode AiMode { get; set; }

		Ai.AiDifficulty AiDifficulty { get; set; }

		bool HasSetPlacements { get; set; }

		CommanderState Commander { get; set; }

		TroopState[] Troops { get; set; }
	}
}
