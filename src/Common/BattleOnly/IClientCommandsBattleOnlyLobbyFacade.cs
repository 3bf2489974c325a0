namespace SongsOfConquest.Common.BattleOnly
{
	/// <summary>
	/// Client side of the lobby commands.
	/// </summary>
	public interface IClientCommandsBattleOnlyLobbyFacade : ICommonCommandsBattleOnlyLobbyFacade
	{
	}
}
