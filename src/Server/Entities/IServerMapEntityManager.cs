/*
 * Extends the shared map entity manager with state creation. Unlike the facades, this gives
 * bacteriaScalingLevel no default.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Entities
{
    public interface IServerMapEntityManager: ICommonMapEntityManager
    {
        IMapEntityState CreateState(MapEntityFormat mapEntityFormat, IUniqueIdProvider idProvider, int bacteriaScalingLevel);
    }
}
