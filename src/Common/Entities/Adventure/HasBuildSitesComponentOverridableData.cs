/*
 * Per-entity build-site data that map designers can override: the agnostic flag, the site layout
 * and the starting building for each site, the last of which is exposed to the level editor.
 */
using SongsOfConquest.LevelEditor;
using Fennelia.Utilities;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class HasBuildSitesComponentOverridableData : IMapEntityComponentOverridableData
    {
        #region PUBLIC VARIABLES  

        public bool IsAgnostic;
        public BuildSiteDefinition[] SiteDefinitions;
        [LevelEditor("LevelEditor/HasBuildSitesComponentOverridableData/InitialBuildings")]
        public List<BuildSiteReference> InitialBuildingReferences = new List<BuildSiteReference>();
        #endregion PUBLIC VARIABLES         
    }
}
