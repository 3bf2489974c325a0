/*
 * Holds one faction's table, pairing each ConvertTownBuildingType with that faction's map entity,
 * and answers lookups in both directions. The class is serializable, and the default list below,
 * filled with Human buildings, is only the field's initial value. ConvertTownTable keeps one of
 * these per faction. It converts a building by reading the building's type in one definition and
 * that type's entity in another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure
{
    [Serializable]
    public class ConvertTownFactionDefinition
    {
        /// <summary>
        /// Defaults to Human to match the default rows; ConvertTownTable matches definitions to
        /// faction indexes through this field.
        /// </summary>
        public FactionTypes Faction = FactionTypes.Human;

        /// <summary>
        /// One row of the table: a building type and the entity that fills it for this faction.
        /// </summary>
        [Serializable]
        public class Mapping
        {
            public ConvertTownBuildingType Type;
            public AdventureMapEntities Building;
        }
        
        /// <summary>
        /// The three build-site rows map to shared BuildSite entities, not Human ones, so any
        /// definitions keeping these defaults all contain the same build-site entities.
        /// </summary>
        public List<Mapping> Mappings = new List<Mapping>()
        {
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.Town,
                Building = AdventureMapEntities.HumanTownCapital,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallGoldGenerator1,
                Building = AdventureMapEntities.HumanCoinery,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallWoodGenerator1,
                Building = AdventureMapEntities.HumanForester,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallStoneGenerator1,
                Building = AdventureMapEntities.HumanStonecutter,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallTower1,
                Building = AdventureMapEntities.HumanWatchtower,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallRecruitment1,
                Building = AdventureMapEntities.HumanHuntingHut,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallRecruitment2,
                Building = AdventureMapEntities.HumanBarracks,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.MediumRecruitment1,
                Building = AdventureMapEntities.HumanHorseStable,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.MediumRecruitment2,
                Building = AdventureMapEntities.HumanMilitaryKeep,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.MediumRecruitment3,
                Building = AdventureMapEntities.HumanFletchery,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.LargeRecruitment1,
                Building = AdventureMapEntities.HumanForge,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.LargeResearch1,
                Building = AdventureMapEntities.HumanMageTower,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.LargeResearch2,
                Building = AdventureMapEntities.HumanLibrary,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.SmallSpecialBuilding1,
                Building = AdventureMapEntities.HumanSawmill,
            },
            new Mapping() 
            { 
                Type = ConvertTownBuildingType.MediumMarketPlace1,
                Building = AdventureMapEntities.HumanRuneSmithy,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.SmallSettlement,
                Building = AdventureMapEntities.HumanSmallSettlement,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.LargeSettlement,
                Building = AdventureMapEntities.HumanLargeSettlement,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.TownWallGate,
                Building = AdventureMapEntities.HumanWallGate,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.TownWallGarrison,
                Building = AdventureMapEntities.HumanWallGarrison,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.TownPortal,
                Building = AdventureMapEntities.HumanTownPortal,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.SmallBuildSite,
                Building = AdventureMapEntities.BuildSiteSmall,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.MediumBuildSite,
                Building = AdventureMapEntities.BuildSiteMedium,
            },
            new Mapping()
            {
                Type = ConvertTownBuildingType.LargeBuildSite,
                Building = AdventureMapEntities.BuildSiteLarge,
            },
        };

        /// <summary>
        /// Returns the type of the first row holding the entity, so with duplicate entities the
        /// earlier row wins. An entity with no row makes First throw InvalidOperationException, so
        /// call Contains first when absence is possible.
        /// </summary>
        public ConvertTownBuildingType GetBuildingType(AdventureMapEntities mapEntityType)
        {
            return Mappings.First(x => x.Building == mapEntityType).Type;
        }

        /// <summary>
        /// Same rule in the other direction: the first row with the type wins and a missing type
        /// throws. With the defaults, SmallTower1 gives HumanWatchtower.
        /// </summary>
        public AdventureMapEntities GetMapEntity(ConvertTownBuildingType buildingType)
        {
            return Mappings.First(x => x.Type == buildingType).Building;
        }

        /// <summary>
        /// Does not throw for a missing entity, which is why ConvertTownTable uses it to pick the
        /// definition to search.
        /// </summary>
        public bool Contains(AdventureMapEntities mapEntityType)
        {
            return Mappings.Exists(x => x.Building == mapEntityType);
        }
    }
}
