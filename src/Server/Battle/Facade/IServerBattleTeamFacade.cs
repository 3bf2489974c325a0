/*
 * Creates battle team states and reports client ids: all fighting clients, and the attacker or
 * defender through try-pattern out parameters.
 */
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Battle.Facade
{
    public interface IServerBattleTeamFacade : ICommonBattleTeamFacade
    {
        TeamState Create(ITeamState team);
        int[] GetAllFightingClients();
        bool TryGetAttackingClient(out int clientId);
        bool TryGetDefendingClient(out int clientId);
    }
}
