/*
 * Builds tooltip detail objects for map entity blueprints, which it looks up by id in the
 * adventure or battle manifest held in Settings. Battle details copy the blueprint's name,
 * description and portrait, and resolve each bacteria definition through the bacteria lookup using
 * the given caster information. Adventure details are assembled level by level. Level one comes
 * from the base blueprint, plus building requirements and a build time when the blueprint is a
 * building. Each level upgrade and each walls upgrade then adds an entry that combines income,
 * requirements, build sites unlocked at that level, and garrison data. Income amounts are scaled
 * by config multipliers and rounded up.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using System.Collections.Generic;

using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public class MapEntityManifestRetriever : IMapEntityManifestRetriever
    {
		/// <summary>
		/// Holds the two manifests that every blueprint lookup in this class reads from.
		/// </summary>
		public class Settings
		{
			public IMapEntityManifest AdventureManifest;
			public IMapEntityManifest BattleManifest;
		}

		readonly Settings _settings;
		readonly IFactionLookup _factionLookup;
		readonly IResearchLookup _researchLookup;
		readonly IBacteriaLookup _bacteriaLookup;

		readonly IGameConfig _config;

		readonly BuildingRequirementBuilding _buildingRequirementDetailProvider;

		public MapEntityManifestRetriever(Settings settings, 
			IFactionLookup factionLookup,
			IResearchLookup researchLookup,
			IBacteriaLookup bacteriaLookup,
			IGameConfig config)
		{
			_settings = settings;
			_factionLookup = factionLookup;
			_researchLookup = researchLookup;
			_bacteriaLookup = bacteriaLookup;
			_config = config;
		}

		public BattleMapEntityDetails GetBattleDetailsFromBlueprint(BattleMapEntities mapEntityType, BacteriaCasterInformation casterInformation)
		{
            // The enum value is cast to ushort and used directly as the blueprint id in the battle
            // manifest.
            var entity = _settings.BattleManifest.GetBlueprint((ushort)mapEntityType);

            // The nested Description initializer has no new, so it sets members on the Description
            // instance the details object already holds rather than assigning a new one.
            var details = new BattleMapEntityDetails
			{
				Description =
				{
					NameKey = entity.NameKey,
					DescriptionKey = entity.DescriptionKey,
					Icon = entity.Portrait,
					Amount = 1
				},
				Bacterias = entity.BacteriaDefinitions.Select(x => _bacteriaLookup.GetDetails(x.BacteriaType, x.DurationType, x.DurationLength, casterInformation)).ToList(),
				BacteriaDefinitions = entity.BacteriaDefinitions,
				Blueprint = entity
			};

			return details;
		}

		public AdventureMapEntityDetails GetAdventureDetailsFromBlueprint(ushort blueprintId, ITeamResourcesState availableResources, List<ResearchTypes> availableResearch, IEnumerable<BuildingRequirementBuilding> availableBuildings, bool queueFull)
		{
			var entity = _settings.AdventureManifest.GetBlueprint(blueprintId);

			var details = new AdventureMapEntityDetails
			{
				Description =
				{
					NameKey = entity.NameKey,
					DescriptionKey = entity.DescriptionKey,
					Icon = entity.Portrait,
					Amount = 1
				},
				CurrentLevel = 1,
				LevelDetails = new List<AdventureMapEntityLevelDetails>(),
				CurrentWalls = 1,
				WallsDetails = new List<AdventureMapEntityLevelDetails>()
			};

			// Stays null for blueprints without a building component, and that null is what level
			// one receives as its requirements.
			BuildingRequirementsDetails requirementDetails = null;
			if (entity.HasComponentBlueprint<IsBuildingComponent>())
			{
				var buildingComponent = entity.GetComponentBlueprint<IsBuildingComponent>();
				requirementDetails = new BuildingRequirementsDetails(buildingComponent.Requirements, availableResources, availableResearch, _researchLookup, availableBuildings, _settings.AdventureManifest, queueFull);
				details.RequirementDetails = requirementDetails;

				// The build time in rounds comes from config and falls back to 2 for Medium and 3
				// for Large. Every other size, Small included, takes the default branch with a
				// fallback of 1.
				switch (buildingComponent.Size)
				{
					case BuildSiteSize.Medium:
						details.BuildTime = _config.GetValue<int>("towns.constructionRoundsForMediumBuildings", 2);
						break;
					case BuildSiteSize.Large:
						details.BuildTime = _config.GetValue<int>("towns.constructionRoundsForLargeBuildings", 3);
						break;
					default:
						details.BuildTime = _config.GetValue<int>("towns.constructionRoundsForSmallBuildings", 1);
						break;
				}
			}

			// These lookups can return null when a component is absent; the null faction is
			// handled here, and CreateIncomeDetails and CreateGarrisonDetails handle a null income
			// or garrison component.
			var incomeComponent = entity.GetComponentBlueprint<IncomeGeneratorComponent>();
			var garrisonComponent = entity.GetComponentBlueprint<GarrisonComponent>();
			var factionComponent = entity.GetComponentBlueprint<FactionComponent>();
			// Without a faction component, faction index 0 is passed to the garrison details.
			var factionIndex = factionComponent != null ? factionComponent.Faction.FactionIndex : 0;
            
			// Level one carries the building requirements; upgrade levels get their requirements
			// from their own definitions.
			var levelOne = new AdventureMapEntityLevelDetails(CreateIncomeDetails(incomeComponent, availableResearch, 1),
				requirementDetails,
				GetBuildSitesForLevel(entity, 1),
				CreateGarrisonDetails(garrisonComponent, 1, factionIndex));

			details.LevelDetails.Add(levelOne);

			if (entity.HasComponentBlueprint<LevelComponent>())
			{
				var levelComponent = entity.GetComponentBlueprint<LevelComponent>();
				// Upgrade index i becomes level i + 2 because level one is the base blueprint; two
				// upgrades yield levels 2 and 3.
				for (var i = 0; i < levelComponent.LevelUpgrades.Count; i++)
				{
					details.LevelDetails.Add(CreateLevelDetails(i + 2, levelComponent.LevelUpgrades[i], incomeComponent, availableResources, availableResearch, availableBuildings, entity, garrisonComponent, factionIndex));
				}
            }

			//Walls

			details.WallsDetails.Add(levelOne);

            // The walls list starts with the same level-one object as LevelDetails. Walls upgrade
            // i is also numbered i + 2, so its income, build sites and garrison match those of the
            // same level number.
            if (entity.HasComponentBlueprint<WallsComponent>())
			{
				var wallsComponent = entity.GetComponentBlueprint<WallsComponent>();
				for (var i = 0; i < wallsComponent.Upgrades.Count; i++)
				{
					details.WallsDetails.Add(CreateLevelDetails(i + 2, wallsComponent.Upgrades[i], incomeComponent, availableResources, availableResearch, availableBuildings, entity, garrisonComponent, factionIndex));
				}
			}

			return details;
		}

        public IMapEntityBlueprint GetAdventureBlueprint(AdventureMapEntities entity)
        {
            return _settings.AdventureManifest.GetBlueprint((ushort) entity);
        }

        public IMapEntityBlueprint GetBattleBlueprint(BattleMapEntities entity)
        {
            return _settings.BattleManifest.GetBlueprint((ushort)entity);
        }

        /// <summary>
        /// Returns only the sites whose MinRequiredLevel equals the level exactly, so each level
        /// lists the sites it newly unlocks rather than a running total. The list is empty when the
        /// blueprint has no build sites component.
        /// </summary>
        private List<BuildSiteSize> GetBuildSitesForLevel(IMapEntityBlueprint blueprint, int level)
		{
			var sites = new List<BuildSiteSize>();
			if (blueprint.TryGetComponentBlueprint<HasBuildSitesComponent>(out var hasBuildSites))
			{
				sites.AddRange(hasBuildSites.SiteDefinitions.Where(x => x.MinRequiredLevel == level).Select(x => x.Size));
			}

			return sites;
		}

		/// <summary>
		/// Requirements for upgrade levels are always built with queueFull set to false, regardless
		/// of the caller's queue state.
		/// </summary>
		AdventureMapEntityLevelDetails CreateLevelDetails(int level, MapEntityLevelDefinition definition, IncomeGeneratorComponent incomeComponent, ITeamResourcesState availableResources, List<ResearchTypes> availableResearch, IEnumerable<BuildingRequirementBuilding> availableBuildings, IMapEntityBlueprint blueprint, GarrisonComponent garrisonComponent, int factionIndex)
        {
            return new AdventureMapEntityLevelDetails(CreateIncomeDetails(incomeComponent, availableResearch, level),
					new BuildingRequirementsDetails(definition.Requirements, availableResources, availableResearch, _researchLookup, availableBuildings, _settings.AdventureManifest, false),
					GetBuildSitesForLevel(blueprint, level),
					CreateGarrisonDetails(garrisonComponent, level, factionIndex));
		}

		IncomeDetails CreateIncomeDetails(IncomeGeneratorComponent incomeComponent, List<ResearchTypes> purchasedResearch, int level)
		{
			if (incomeComponent != null)
			{
				// Picks the highest income tier whose Level is at or below the requested level.
				// With tiers at 1 and 3, level 2 uses tier 1 and level 4 uses tier 3. At least one
				// tier must be at or below the level, because Max over an empty sequence throws.
				var incomeForLevel = incomeComponent.IncomePerLevel.Where(x => level >= x.Level).Max(x => x.Level);
				// The research filter and multipliers below are applied to the result of GetCopy
				// rather than to the blueprint's stored definition.
				var definition = incomeComponent.IncomePerLevel.First(x => x.Level == incomeForLevel).Definition.GetCopy();

				//Filter by purchased research

				definition = definition.FilterByRequiredResearch(purchasedResearch);

				//Multipliers

				var troopIncomeMultiplier = _config.TryGetValue("towns.troopIncomeMultiplier", 1f);

				foreach (var troop in definition.Troops)
				{
					// Values are rounded up after scaling. With a multiplier of 1.5, a size of 5
					// becomes 7.5 and then 8; the default multiplier of 1 leaves the values
					// unchanged.
					troop.Reference.Size = Mathf.CeilToInt(troop.Reference.Size * troopIncomeMultiplier);
					troop.InitialInstantIncome = Mathf.CeilToInt(troop.InitialInstantIncome * troopIncomeMultiplier);
                }

				var resourceIncomeMultiplier = _config.TryGetValue("towns.resourceIncomeMultiplier", 1f);

				foreach (var resource in definition.Resources)
				{
					// Resource amounts round up in the same way; for example, 3 × 1.2 = 3.6
					// becomes 4.
					resource.Amount = Mathf.CeilToInt(resource.Amount * resourceIncomeMultiplier);
				}

				return definition.GetIncomeDetails(_factionLookup);
			}

			// Entities without an income component get an empty IncomeDetails for every level.
			return new IncomeDetails();
		}

		/// <summary>
		/// The level only sets IsFirstLevel. The garrison list is the same for every level: one max
		/// value per garrison entry, or an empty details object when there is no component.
		/// </summary>
		GarrisonDetails CreateGarrisonDetails(GarrisonComponent garrisonComponent, int level, int factionId)
		{
			var details = new GarrisonDetails();

			if (garrisonComponent == null)
			{
				return details;
			}

			details.Garrison = garrisonComponent.GarrisonEntries.Select(g => g.MaxGarrison).ToList();
            details.FactionLookup = _factionLookup;

			details.IsFirstLevel = level == 1;

			details.FactionId = factionId;

			return details;
		}
    }
}
