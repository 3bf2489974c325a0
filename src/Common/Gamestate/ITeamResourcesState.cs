/*
 * Team resources, reachable as six named properties, by ResourceType or as a list, with Copy
 * returning another ITeamResourcesState.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Gamestate
{
    /// <summary>
    /// Gamestate interface for team resources.
    /// </summary>
    public interface ITeamResourcesState
    {
        Resource Gold { get; }
        Resource Wood { get; }
        Resource Stone { get; }
        Resource AncientAmber { get; }
        Resource Glimmerweave { get; }
        Resource CelestialOre { get; }

        Resource GetResource(ResourceType type);

        ITeamResourcesState Copy();

        List<Resource> GetAllResources();
    }
}
