/*
 * Battle cache manager: the general per-team caches, plus a troop distributor fetched by team id.
 */
using System;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Battle;

#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    public interface IBattleCacheManager : ICacheManager, IPathfinderCacheProvider, IDisposable
    {
        IBattleTroopDistributor GetBattleTroopDistributor(int teamId);
    }
}
