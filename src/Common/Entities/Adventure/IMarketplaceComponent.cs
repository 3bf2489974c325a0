/*
 * Map entity component for a marketplace that reports a team count.
 */
using System;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IMarketplaceComponent : IMapEntityComponent, IDisposable
    {
		int GetTeamCount();
    }
}
