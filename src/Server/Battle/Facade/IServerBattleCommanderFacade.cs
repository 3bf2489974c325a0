/*
 * Extends the shared battle commander facade by creating a battle commander state from an existing
 * commander, using a supplied id provider.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;

namespace SongsOfConquest.Server.Battle.Facade
{
    public interface IServerBattleCommanderFacade : ICommonBattleCommanderFacade
    {
        CommanderState Create(ICommanderState commander, IUniqueIdProvider idGenerator);
    }
}
