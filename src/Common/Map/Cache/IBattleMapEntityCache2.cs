/*
 * Battle map entity cache combining map, resettable and float-positioned cache contracts, plus
 * adding a single map entity.
 */
namespace SongsOfConquest.Common.Map.Cache
{
    using SongsOfConquest.Common.Entities;
    using Fennelia.Cartography;
    using UnityEngine;

    public interface IBattleMapEntityCache2 : IMapEntityMapCache, IResetableCache, IMapPositionCacheItem<float>
    {
        
        void AddMapEntity(SongsOfConquest.Common.Entities.IMapEntity mapEntity);
        
    }
}
