/*
 * Map entity component for entities with build sites: current construction count, a free-site
 * check and the initial buildings list.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.LevelEditor;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IHasBuildSitesComponent : IMapEntityComponent, IDisposable
    {
        int CurrentConstructionCount { get; }

        bool HasFreeBuildSites();

        List<BuildSiteReference> InitialBuildings { get; }
    }
}
