/*
 * Answers questions about the build sites and buildings attached to a map entity. Every call scans
 * the entity's child entities again, and nothing is cached. Counting, free-site checks and the
 * initial building list are shared by the client and server variants. The initial list comes from
 * the level-editor data unless the entity is faction-agnostic.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using Fennelia.Networking;
using Fennelia.Utilities;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.LevelEditor;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonHasBuildSitesComponent :
        AbstractAdventureMapEntityComponent<HasBuildSitesComponentOverridableData,
        EmptyMapEntityComponentStaticData, IHasBuildSitesComponent>, IHasBuildSitesComponent
    {
        #region PROPERTIES  

        /// <summary>
        /// Recounted on each access: the children of this entity that carry a build-site component
        /// and report an active construction.
        /// </summary>
        public int CurrentConstructionCount
        {
            get
            {
                var entities = AdventureFacade.MapEntities.GetChildEntities(Entity.Id);
                int count = 0;
                foreach (var entity in entities)
                {
                    if (entity.TryGetComponent(out IIsBuildSiteComponent buildSiteComponent))
                    {
                        if (buildSiteComponent.IsCurrentlyConstructing)
                        {
                            count++;
                        }
                    }
                }

                return count;
            }
        }

        #endregion PROPERTIES

        #region PUBLIC METHODS  

        /// <summary>
        /// Children go into two independent tallies, so a child carrying both components adds to
        /// both. Example: five build-site children and three building children give 3 &lt; 5, which
        /// is true. With no build-site children the result is false.
        /// </summary>
        public bool HasFreeBuildSites()
        {
            var entities = AdventureFacade.MapEntities.GetChildEntities(Entity.Id);

            int total = 0;
            int built = 0;
            foreach (var entity in entities)
            {
                if (entity.HasComponent<IIsBuildSiteComponent>())
                {
                    total++;
                }


                if (entity.HasComponent<IIsBuildingComponent>())
                {
                    built++;
                }
            }

            return built < total;
        }

        /// <summary>
        /// Agnostic entities get a fresh empty list on each call. Otherwise the stored list itself
        /// is returned, so edits to it change the overridable data.
        /// </summary>
        public List<BuildSiteReference> InitialBuildings
        {
            get
            {
                if (OverridableData.IsAgnostic)
                {
                    return new List<BuildSiteReference>
                    {
                    };
                }
                else
                {
                    return OverridableData.InitialBuildingReferences;
                }
            }
        }


        #endregion PUBLIC METHODS
    }
}
