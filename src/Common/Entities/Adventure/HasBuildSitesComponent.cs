/*
 * Editor blueprint for entities that hold build sites. It picks the site layout for a city size
 * and seeds the per-entity data with one empty building slot per site. At runtime that data is
 * used by the server and client component types it names.
 */
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.LevelEditor;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using Fennelia.MapGenerator;


namespace SongsOfConquest.Common.Entities.Adventure
{
    public class HasBuildSitesComponent : AbstractMapEntityComponentBlueprint
    {
        #region INSPECTOR VARIABLES  

        public FactionTypes Faction = FactionTypes.Imperium;
        public bool IsAgnostic;
        public CitySizes Size;
        [SerializeField]
        private GlobalBuildSiteLocations _globalBuildSiteLocations;
        #endregion INSPECTOR VARIABLES  

        #region PROPERTIES  

        /// <summary>
        /// The layout is read from the shared location asset using the numeric value of Size as the
        /// key.
        /// </summary>
        public BuildSiteDefinition[] SiteDefinitions => _globalBuildSiteLocations.GetSettlementData((int)Size);

        #endregion PROPERTIES

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            var overridableData = new HasBuildSitesComponentOverridableData();
            overridableData.IsAgnostic = IsAgnostic;
            overridableData.SiteDefinitions = SiteDefinitions;
            
            // Each slot starts empty and inherits the blueprint's faction and agnostic flag; only
            // its size comes from the site definition. The sites also determine the list's length:
            // three sites give three slots.
            overridableData.InitialBuildingReferences = SiteDefinitions.Select(
                x => new BuildSiteReference
                {
                    IsAgnostic = IsAgnostic,
                    Faction = Faction,
                    Size = x.Size,
                    IsEmpty = true
                }).ToList();

            return overridableData;
        }

        public override Type ServerComponentType => typeof(ServerHasBuildSitesComponent);

        public override Type ClientComponentType => typeof(ClientHasBuildSitesComponent);

        public override int Priority => 00;
    }
}
