/*
 * Map entity component exposing a single Spawn operation.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    public interface ISpawnableComponent : IMapEntityComponent, IDisposable
    {
        void Spawn();
    }
}
