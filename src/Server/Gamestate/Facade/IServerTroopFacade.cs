/*
 * Creates a troop state from a troop reference, on top of the shared troop facade.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public interface IServerTroopFacade : ICommonTroopFacade
    {
        ITroopState Create(TroopReference troopReference);
    }
}
