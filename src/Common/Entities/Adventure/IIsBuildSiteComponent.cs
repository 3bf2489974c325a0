/*
 * Map entity component for a build site: its size, hidden flag, construction status, the entity
 * being built and turns remaining.
 */
using System;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IIsBuildSiteComponent : IMapEntityComponent, IDisposable
    {
        bool IsCurrentlyConstructing { get; }

        AdventureMapEntities EntityBeingConstructed { get; set; }

        int TurnsUntilConstructed { get; set; }

        BuildSiteSize Size { get; }
		bool IsHidden { get; }
    }
}
