/*
 * Extends the shared battle map entity facade and the entity lookup with state creation from a map
 * entity format. bacteriaScalingLevel defaults to -1 when it is not given.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Battle.Facade
{
    public interface IServerBattleMapEntityFacade : ICommonBattleMapEntityFacade, IMapEntityLookup
    {
        IMapEntityState CreateState(MapEntityFormat mapEntityFormat, IUniqueIdProvider idGenerator, int bacteriaScalingLevel = -1);
    }
}
