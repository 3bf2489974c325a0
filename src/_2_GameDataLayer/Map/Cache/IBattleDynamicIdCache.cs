/*
 * Dynamic id cache for battles that also accepts map entity states through AddMapEntity.
 */
namespace _2_GameDataLayer.Map.Cache
{
    using SongsOfConquest.Common.Entities;
    using SongsOfConquest.Common.Map.Cache;

    public interface IBattleDynamicIdCache : IDynamicIdCache
    {
        
        void AddMapEntity(IMapEntityState mapEntityState);
        
    }
}
