/*
 * Declares a factory that asynchronously builds a BattleOnlyLobbyState for a given IGame.
 */
using Fennelia.Networking;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface IBattleOnlyLobbyStateFactory
	{
		Async<BattleOnlyLobbyState> Create(IGame game);
	}
}
