namespace SongsOfConquest.Common.BattleOnly
{
	/// <summary>
	/// Server side of the lobby commands.
	/// </summary>
	public interface IServerCommandsBattleOnlyLobbyFacade : ICommonCommandsBattleOnlyLobbyFacade
	{
	}
}
