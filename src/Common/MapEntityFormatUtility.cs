/*
 * Builds the build-site child entities of a placed map entity from its blueprint. Each site's
 * position is the parent's tile plus the site's local offset, and its entity id comes from the
 * site size, the faction and a town conversion table.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public static class MapEntityFormatUtility
    {
        public static MapEntityFormat[] GetChildEntities(this MapEntityFormat format, IMapEntityManifest mapEntityManifest, IConvertTownTable convertTownTable, int currentParentLevel = -1)
        {
            var results = new List<MapEntityFormat>();
            // Ids of zero or below return an empty array without consulting the manifest.
            if (format.Id <= 0)
                return results.ToArray();
            var mapEntityBlueprint = mapEntityManifest.GetBlueprint(format.Id);
            // A parent level of -1 lifts the level limit, so every site definition passes the
            // MinRequiredLevel check; level 2 keeps only sites needing level 2 or less.
            int minLevel = currentParentLevel == -1 ? int.MaxValue : currentParentLevel;

            if (mapEntityBlueprint.HasComponentBlueprint<HasBuildSitesComponent>())
            {
                var buildSites = mapEntityBlueprint.GetComponentBlueprint<HasBuildSitesComponent>();
                if (buildSites.SiteDefinitions != null)
                {
                    foreach (var siteDef in buildSites.SiteDefinitions)
                    {
                        if (siteDef.MinRequiredLevel > minLevel)
                            continue;

                        // The parent at (10,4) with a site offset of (1,-1) gives a child at
                        // (11,3).
                        var localPosition = new Vector2Int(format.X + siteDef.LocalPosition.x, format.Y + siteDef.LocalPosition.y);
                        var entity = new MapEntityFormat((byte) localPosition.x, (byte) localPosition.y, siteDef.Size.GetBuildSiteIdFromSize(buildSites.Faction, convertTownTable));
                        results.Add(entity);
                    }
                }
            }

            return results.ToArray();
        }
    }
}
