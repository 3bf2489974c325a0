/*
 * Map entity component exposing the faction reference associated with the entity.
 */
using System;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IFactionComponent : IMapEntityComponent, IDisposable
    {
		FactionReference Faction { get; }
    }
}
