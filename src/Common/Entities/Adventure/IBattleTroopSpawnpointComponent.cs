/*
 * Map entity component describing a battle troop spawn point by its battle side and spawn point
 * type.
 */
using System;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IBattleTroopSpawnpointComponent : IMapEntityComponent, IDisposable
    {
        BattleSide Side { get; }
        TroopSpawnPointType Type { get; }
    }
}
