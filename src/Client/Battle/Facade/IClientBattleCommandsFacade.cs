/*
 * Adds client-only battle commands to the shared battle command set: signalling readiness, asking
 * whether the server will end the turn, updating a commander's spell quickbar, handing a team to
 * the AI auto-battler, and a disconnect callback.
 */
using SongsOfConquest.Client.Gamestate.Facade;
using System;
using SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Client.Battle.Facade
{
	public interface IClientBattleCommandsFacade : ICommonBattleCommandsFacade
	{
		void Ready();
		bool WillServerEndTurn();
		void UpdateSpellbookQuickbar(int commanderId, int[] quickbar);
		Action<ClientDisconnectedPayload> OnClientDisconnected { get; set; }
		void TurnOnAiAutoBattler(int teamId);
	}
}
