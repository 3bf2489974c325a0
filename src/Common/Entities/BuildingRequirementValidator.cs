/*
 * Checks whether a map entity can build something for a team. It tests cost, the entity's level,
 * research and existing child buildings, in that order, and returns the first failure as a
 * response code. The instance methods gather state from the team, research and entity-manager
 * services supplied by Zenject, then hand off to static helpers that take plain data. Other code,
 * such as the requirement details drawer, can call those helpers directly and get the same answers
 * without the services. Buildings are compared through small snapshots of each child entity's
 * blueprint id and level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities
{
    public class BuildingRequirementValidator : IBuildingRequirementValidator
    {
        private readonly ITeamProvider _teamProvider;
        private readonly IResearchProvider _researchProvider;
        private readonly ICommonMapEntityManager _entityManager;

        public BuildingRequirementValidator(
            ITeamProvider teamProvider, 
            IResearchProvider researchProvider,
            ICommonMapEntityManager entityManager)
        {
            _teamProvider = teamProvider;
            _researchProvider = researchProvider;
            _entityManager = entityManager;
        }

        /// <summary>
        /// Stops at the first unmet requirement, so only one problem is reported even when several
        /// are missing. For example, a build the team cannot afford that also lacks research
        /// returns CantAfford, not MissingResearch.
        /// </summary>
        public BuildingRequirementProviderResponse Validate(int mapEntityId, IBuildingRequirements requirements, int teamId)
        {
            // validate resources are available
            var teamResources = _teamProvider.Get(teamId).Resources;
            if (!ValidateCost(requirements.Cost, teamResources))
                return BuildingRequirementProviderResponse.CantAfford;
 
            // validate requirements, such as upgrade level
            var buildingLevel = 1; // not all buildings have levels
            // An entity without a level component counts as level 1, so a RequiredLevel of 0 or 1
            // passes and anything higher returns LevelToLow.
            if (_entityManager.Get(mapEntityId).TryGetComponent<ILevelComponent>(out var levelComponent))
                buildingLevel = levelComponent.Level;
            if (requirements.RequiredLevel > buildingLevel)
                return BuildingRequirementProviderResponse.LevelToLow;

            // validate research requirements
            var allResearch = _researchProvider.GetTeamWideAndMapEntityResearch(teamId, mapEntityId);
            // Select is lazy, so each ValidateResearch call below enumerates allResearch again.
            var availableResearch = allResearch.Select(x => x.Type);
            // An empty RequiredResearch array passes, because Any over no items is false.
            if (requirements.RequiredResearch.Any(x => !ValidateResearch(x, availableResearch)))
                return BuildingRequirementProviderResponse.MissingResearch;

            // validate building requirements, such as castles to upgrade into keeps
            var availableBuildings = GetAvailableBuildings(_entityManager, mapEntityId);
            // Each requirement is counted on its own against the same children, so two
            // requirements naming the same blueprint can both be met by one child.
            if (requirements.RequiredBuildings.Any(x => !ValidateBuilding(x, availableBuildings)))
                return BuildingRequirementProviderResponse.MissingBuilding;
            
            // success - all requirements met!
            return BuildingRequirementProviderResponse.Success;
        }

        /// <summary>
        /// Checks one building requirement against the entity's children, with no cost, level or
        /// research check.
        /// </summary>
        public bool Validate(RequiredBuilding building, int mapEntityId)
        {
            var availableBuildings = GetAvailableBuildings(_entityManager, mapEntityId);
            return ValidateBuilding(building, availableBuildings);
        }

        /// <summary>
        /// Research held team-wide or by this entity both count.
        /// </summary>
        public bool Validate(ResearchTypes research, int mapEntityId, int teamId)
        {
            var allResearch = _researchProvider.GetTeamWideAndMapEntityResearch(teamId, mapEntityId);
            var availableResearch = allResearch.Select(x => x.Type);
            return ValidateResearch(research, availableResearch);
        }

        #region statics

        public static bool ValidateCost(Cost cost, ITeamResourcesState resources)
        {
            return resources.CanAffordCost(cost);
        }

        public static bool ValidateResearch(ResearchTypes research, IEnumerable<ResearchTypes> availableResearch)
        {
            // A null research list fails every requirement rather than throwing.
            if (availableResearch == null)
                return false;
            return availableResearch.Contains(research);
        }

        public static bool ValidateBuilding(RequiredBuilding building, IEnumerable<BuildingRequirementBuilding> availableBuildings)
        {
            // Counts children with the matching blueprint id at or above the minimum level. For
            // example, with count 2 and minLevel 2, children of that blueprint at levels 1, 2 and
            // 3 give 2, which meets the requirement.
            int? buildingCount = availableBuildings?.Count(x => 
                x.blueprintId == (UInt16)building.entity &&
                x.level >= building.minLevel);
            // In C#, comparing a null int? with >= is false, so a null children list fails every
            // building requirement, even one with count 0.
            return buildingCount >= building.count;
        }

        public static IEnumerable<BuildingRequirementBuilding> GetAvailableBuildings(
            ICommonMapEntityManager manager, int mapEntityId)
        {
            var availableBuildings = manager.GetChildrenOfParent(mapEntityId);
            // A null children result is passed on as null, which ValidateBuilding treats as
            // failure.
            if (availableBuildings == null)
                return null;
            
            // The projection is lazy, so child levels are read when the sequence is enumerated,
            // not when this method returns.
            return availableBuildings.Select(x =>
            {
                if (x.TryGetComponent<ILevelComponent>(out var levelComponent))
                    return new BuildingRequirementBuilding
                        {blueprintId = x.BlueprintId, level = levelComponent.Level};

                // Children without a level component count as level 1, the same default Validate
                // uses for the parent.
                return new BuildingRequirementBuilding {blueprintId = x.BlueprintId, level = 1};
            });
        }

        public static void InstallBindings(DiContainer container, IAdventureState adventureState)
        {
            // Registers one shared instance under every interface the class implements, so Zenject
            // supplies it wherever those interfaces are injected.
            container.BindInterfacesTo<BuildingRequirementValidator>().AsSingle();
        }

        #endregion
    }
}
