/*
 * Map entity component exposing the team color assigned to the entity.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IColorIndexComponent : IMapEntityComponent, IDisposable
    {
        TeamColor Color { get; }
    }
}
