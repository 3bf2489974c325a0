/*
 * Per-team lobby record of identity, faction, name, AI mode and difficulty, readiness,
 * partnership, colour forcing, alive flag, starting commander and player settings.
 */
namespace SongsOfConquest.Common.Lobby
{
	using SongsOfConquest.Common.Ai;

	public interface ILobbyTeamState
	{
		int Id { get; set; }
		int FactionIndex { get; set; }
		string StoredName { get; set; }
		AiMode AiMode { get; set; }
		AiDifficulty AiDifficulty { get; set; }
		bool IsReadyToStart { get; set; }
		int PartnershipIndex { get; set; }
		bool IsColorForced { get; set; }
		bool IsAlive { get; set; }
		CommanderReference StartingCommander { get; set; }
		LobbyPlayerSettings PlayerSettings { get; set; }
		/// <summary>
		/// Only OriginalPlayerSettings is read-only here; PlayerSettings can be replaced.
		/// </summary>
		LobbyPlayerSettings OriginalPlayerSettings { get; }
	}
}
