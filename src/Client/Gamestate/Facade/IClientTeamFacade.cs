/*
 * Adds locality queries over teams: joining a team by id, checking whether a team is local, local
 * and human, or remote or AI, and exposing the local team in control, its id and the local team
 * count.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public interface IClientTeamFacade : ICommonTeamFacade
	{
		void Join(int id);
		bool IsCurrentLocal { get; }
		bool GetIsLocal(int id);
		bool GetIsLocalAndHuman(int id);
		bool GetIsRemoteOrAI(int id);

		ITeamState LocalTeamInControl { get; }

		int LocalTeamInControlId { get; }
		int LocalTeamCount { get; }
	}
}
