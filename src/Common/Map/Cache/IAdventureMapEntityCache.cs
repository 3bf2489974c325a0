/*
 * Adventure-map variant of the entity cache, inheriting IMapEntityMapCache's lookups, reset and
 * float position values.
 */
using Fennelia.Cartography;
using SongsOfConquest.Common.Entities;

#nullable enable


namespace SongsOfConquest.Common.Map.Cache
{
    public interface IAdventureMapEntityCache : IMapEntityMapCache, IResetableCache, IMapPositionCacheItem<float>
    {
        void AddMapEntity(IMapEntity mapEntity);
    }
}
