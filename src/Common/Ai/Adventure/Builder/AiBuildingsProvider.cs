/*
 * Builds the list of building-related AI options for one team on each call. GetOptions clears a
 * reused list and makes sure the team has a building blackboard object. It then groups the team's
 * owned towns and settlements into a team context and visits towns, large settlements and small
 * settlements in that order. For each one, a town context is built from its enabled child
 * entities, and options are added for free build sites, upgrading the town or settlement itself,
 * its walls, its existing buildings (upgrade or sell) and research actions. Options are taken from
 * the shared AI pool by type and reinitialized before they are added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Options;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Builder
{
    /// <summary>
    /// Option provider for teams. Every call to GetOptions fills and returns the same _options
    /// list, so results from one call are overwritten by the next.
    /// </summary>
    public class AiBuildingsProvider : IAiOptionProvider<ITeamState>
    {
        [Inject]
        private readonly IAiPool _aiPool;

        [Inject]
        private readonly ICommonAdventureFacade _adventureFacade;

        [Inject]
        private readonly IConvertTownTable _convertTownTable;

        /// <summary>
        /// Reused between calls and returned directly as the result, so a caller that keeps the
        /// previous result sees it cleared and refilled.
        /// </summary>
        private readonly List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

        /// <summary>
        /// Its blackboard holds one BuildingBlackboardObject per team. CreateBlackboardObject
        /// creates it, and AddOptionsForTownOrSettlement reads it to skip reserved build sites.
        /// </summary>
        [Inject]
        private AdventureDecisionInput _decisionInput;

        /// <summary>
        /// Every value of the enum, including the town, settlement, wall, portal and build site
        /// types, which AddBuildingOptionsForBuildSite filters out.
        /// </summary>
        private readonly ConvertTownBuildingType[] _buildingTypes =
            (ConvertTownBuildingType[]) Enum.GetValues(typeof(ConvertTownBuildingType));

        /// <summary>
        /// Every entity gets a build plan, and the main flag is shared across the three loops. The
        /// first entity visited gets the Main variant: the first town if any towns exist, otherwise
        /// the first large settlement, otherwise the first small settlement.
        /// </summary>
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            // Without this clear, options from the previous call would remain in the list next to
            // the new ones.
            _options.Clear();
            // Must run before the per-town work, because AddOptionsForTownOrSettlement fetches the
            // team's blackboard object with FirstOrDefault and uses it without a null check.
            CreateBlackboardObject(team);
            var teamBuildingContext = CreateTeamBuildingContext(team);

            var main = false;
            foreach (var town in teamBuildingContext.Towns)
            {
                var buildPlan = BuildPlan.Town;
                if (main == false)
                {
                    buildPlan = BuildPlan.MainTown;
                    main = true;
                }

                AddOptionsForTownOrSettlement(team, teamBuildingContext, town, buildPlan, _options);
                AddAllPotentialResearch(team, town, _options);
            }
            foreach (var largeSettlement in teamBuildingContext.LargeSettlements)
            {
                var buildPlan = BuildPlan.LargeSettlement;
                if (main == false)
                {
                    buildPlan = BuildPlan.MainLargeSettlement;
                    main = true;
                }
                AddOptionsForTownOrSettlement(team, teamBuildingContext, largeSettlement, buildPlan, _options);
                AddAllPotentialResearch(team, largeSettlement, _options);
            }
            // Alternates small-settlement plans. With towns present, small settlements at index 0,
            // 1 and 2 get Auxiliary, Small and Auxiliary.
            var index = 0;
            foreach (var smallSettlement in teamBuildingContext.SmallSettlements)
            {
                var buildPlan = BuildPlan.SmallSettlement;
                if (main == false)
                {
                    buildPlan = BuildPlan.MainSmallSettlement;
                    main = true;
                    // Offsets the increment below so the main settlement does not count. Example
                    // with no towns or large settlements and three small settlements: the first is
                    // main (index -1 then 0), the second gets Auxiliary (index 0), and the third
                    // gets SmallSettlement (index 1).
                    index--;
                }
                else if (index % 2 == 0)
                {
                    buildPlan = BuildPlan.AuxiliarySmallSettlement;
                }
                AddOptionsForTownOrSettlement(team, teamBuildingContext, smallSettlement, buildPlan, _options);
                AddAllPotentialResearch(team, smallSettlement, _options);
                index++;
            }
            // Completes at once, wrapping the shared _options field rather than a copy.
            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        /// <summary>
        /// Returns the first commander that GetForTeam yields for these arguments, or null when the
        /// team has none. The null value is passed on into the TeamBuildingContext.
        /// </summary>
        private ICommanderState CalculateMainCommander(ITeamState team)
        {
            var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, true, false);
            if (!commanders.Any())
            {
                return null;
            }

            return commanders.First();
        }

        /// <summary>
        /// Adds options in a fixed order: build sites, self-upgrade, walls, then existing
        /// buildings. Only the build-site step depends on construction capacity. The upgrade, wall
        /// and existing-building checks run even when the entity is constructing at maximum
        /// capacity.
        /// </summary>
        private void AddOptionsForTownOrSettlement(ITeamState team, TeamBuildingContext teamBuildingContext,
            IMapEntity townOrSettlement, BuildPlan buildPlan, List<IAiOption<IDecisionInput>> optionsToAddTo)
        {
            var townBuildingContext = CreateTownBuildingContext(townOrSettlement, teamBuildingContext);

            if (!_adventureFacade.MapEntities.IsConstructingAtMaxCapacity(townOrSettlement.Id))
            {
                // Present for this team because GetOptions calls CreateBlackboardObject first.
                var blackboardObject =
                    _decisionInput.Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o =>
                        o.TeamId == team.Id);

                // Holds one candidate site per size. A later site of the same size overwrites an
                // earlier one, so only the last unreserved site of each size in BuildSites order
                // gets options. Example: unreserved small sites A then B leave only B. At most
                // three sites per entity are offered.
                IMapEntity smallSite = null;
                IMapEntity mediumSite = null;
                IMapEntity largeSite = null;
                foreach (var buildSite in townBuildingContext.BuildSites)
                {
                    // Sites already reserved on the team's blackboard object are left out of the
                    // candidates.
                    if (blackboardObject.HasReservedBuildSite(townOrSettlement, buildSite))
                    {
                        continue;
                    }

                    switch (buildSite.GetComponent<IIsBuildSiteComponent>().Size)
                    {
                        case BuildSiteSize.Small:
                            smallSite = buildSite;
                            break;
                        case BuildSiteSize.Medium:
                            mediumSite = buildSite;
                            break;
                        case BuildSiteSize.Large:
                            largeSite = buildSite;
                            break;
                    }
                }

                // A size with no free site is still null here. AddBuildingOptionsForBuildSite
                // returns at once for null.
                AddBuildingOptionsForBuildSite(team, teamBuildingContext, townBuildingContext,
                    smallSite, buildPlan, optionsToAddTo);
                AddBuildingOptionsForBuildSite(team, teamBuildingContext, townBuildingContext,
                    mediumSite, buildPlan,
                    optionsToAddTo);
                AddBuildingOptionsForBuildSite(team, teamBuildingContext, townBuildingContext,
                    largeSite, buildPlan,
                    optionsToAddTo);
            }

            var canLevelUpCityResult = _adventureFacade.Commands.CanLevelUpMapEntity(townOrSettlement.Id);
            // Besides success, error codes 14 and 15 also let the upgrade option through, so the
            // option is offered even when the level-up check fails with one of those codes.
            if (canLevelUpCityResult.success || canLevelUpCityResult.errorCode == 14 ||
                canLevelUpCityResult.errorCode == 15)
            {
                // An entity without an adventure map entity gets no self-upgrade option.
                if (townOrSettlement.TryGetAdventureMapEntity(out var townOrSettlementMapEntity))
                {
                    var type = _convertTownTable.GetBuildingType(townOrSettlementMapEntity);
                    // The table's building type for the town or settlement entity picks the
                    // upgrade option class.
                    var nextBuildingOption = CreateTownOrSettlementUpgradeOption(type);
                    nextBuildingOption.Reinitialize(
                        team, teamBuildingContext, townBuildingContext, buildPlan, townOrSettlement, false);
                    optionsToAddTo.Add(nextBuildingOption);
                }
            }

            var canLevelUpTownWallsResult = _adventureFacade.Commands.CanLevelUpMapEntityWalls(townOrSettlement.Id);
            // Unlike the level-up check above, only error code 14 is accepted here besides
            // success.
            if (canLevelUpTownWallsResult.success ||
                canLevelUpTownWallsResult.errorCode == 14)
            {
                // The final Reinitialize argument is true here, while the self-upgrade and
                // building options pass false.
                var townGateOption = _aiPool.Option.Take<TownWallGateBuildingOption>();
                townGateOption.Reinitialize(
                    team, teamBuildingContext, townBuildingContext, buildPlan, townOrSettlement, true);
                optionsToAddTo.Add(townGateOption);
            }

            foreach (var building in townBuildingContext.Buildings)
            {
                if (building.TryGetAdventureMapEntity(out var mapEntity))
                {
                    var convertTownBuildingType = _convertTownTable.GetBuildingType(mapEntity);
                    // Level-1 stone and wood generators always get a sell option. This happens
                    // whether or not they can level up, so one building can yield both a sell
                    // option and an upgrade option.
                    if (convertTownBuildingType == ConvertTownBuildingType.SmallStoneGenerator1
                        || convertTownBuildingType == ConvertTownBuildingType.SmallWoodGenerator1)
                    {
                        var sellBuildingOption = _aiPool.Option.Take<SellBuildingOption>();
                        sellBuildingOption.Reinitialize(team, building);
                        optionsToAddTo.Add(sellBuildingOption);
                    }

                    // Uses the same rule as the self-upgrade: success, or error code 14 or 15,
                    // lets the option through.
                    var canLevelUpResult = _adventureFacade.Commands.CanLevelUpMapEntity(building.Id);
                    if (!canLevelUpResult.success &&
                        canLevelUpResult.errorCode != 14 &&
                        canLevelUpResult.errorCode != 15)
                    {
                        continue;
                    }

                    // Can return null for types with no option class for the team's faction.
                    // As in AddBuildingOptionsForBuildSite, such buildings are skipped.
                    var buildingOption = CreateBuildingOption(team, convertTownBuildingType);
                    if (buildingOption == null)
                    {
                        continue;
                    }
                    // Unlike the build-site options, the target here is the existing building
                    // itself, and no blueprint id is passed.
                    buildingOption.Reinitialize(team, teamBuildingContext, townBuildingContext, buildPlan, building,
                        false);
                    optionsToAddTo.Add(buildingOption);
                }
            }
        }

        /// <summary>
        /// Despite the loop variable name, this iterates the child entities of the given town or
        /// settlement. Each enabled child adds one ResearchAiOption for every BuyResearchAction it
        /// exposes to the team, with no merging of duplicates across children.
        /// </summary>
        private void AddAllPotentialResearch(ITeamState team, IMapEntity townOrSettlement,
            List<IAiOption<IDecisionInput>> optionsToAddTo)
        {
            foreach (var town in _adventureFacade.MapEntities.GetChildEntities(townOrSettlement.Id))
            {
                // Disabled children are skipped, matching the filtering in
                // CreateTownBuildingContext.
                if (town.IsEnabled == false)
                {
                    continue;
                }

                var actions = town.GetActions(team.Id);
                foreach (var action in actions)
                {
                    if (action is BuyResearchAction buyResearchAction)
                    {
                        var option = _aiPool.Option.Take<ResearchAiOption>();
                        option.Reinitialize(
                            town, buyResearchAction.GetResearchType(), team, false, false);
                        optionsToAddTo.Add(option);
                    }
                }
            }
        }

        /// <summary>
        /// Offers every building type that fits a free build site. Each type is mapped to the team
        /// faction's concrete building, and that building's blueprint size must equal the site's
        /// size. Example: a Small site keeps only the types whose IsBuildingComponent size is
        /// Small.
        /// </summary>
        private void AddBuildingOptionsForBuildSite(ITeamState team, TeamBuildingContext teamBuildingContext,
            TownBuildingContext townBuildingContext, IMapEntity buildSite, BuildPlan buildPlan, List<IAiOption<IDecisionInput>> optionsToAddTo)
        {
            if (buildSite == null)
            {
                return;
            }

            var buildSiteComponent = buildSite.GetComponent<IIsBuildSiteComponent>();
            foreach (var buildingType in _buildingTypes)
            {
                // Compares underlying enum values. Negative values, Town, and every value at or
                // above SmallSettlement are skipped, so this filter depends on the enum's
                // declaration order.
                if ((int)buildingType < 0 ||
                    (buildingType == ConvertTownBuildingType.Town || buildingType >= ConvertTownBuildingType.SmallSettlement))
                {
                    continue;
                }

                // The table turns the faction index and generic type into a concrete building id.
                // That id is cast to ushort for the blueprint lookup and passed again to
                // Reinitialize.
                var adventureBuildingType = _convertTownTable.GetBuilding(team.FactionIndex, buildingType);
                var buildingBlueprint =
                    _adventureFacade.MapEntities.GetBlueprint((ushort) adventureBuildingType);
                var buildingComponent =
                    buildingBlueprint.GetComponentBlueprint<IsBuildingComponent>();
                // A blueprint without a building component cannot be size-checked, so it is logged
                // and skipped.
                if (buildingComponent == null)
                {
                    UnityEngine.Debug.LogError("Could not find building component for " + buildingBlueprint.NameKey);
                    continue;
                }
                // Size matching is exact: a Small building is never offered on a Medium or Large
                // site.
                if (buildingComponent.Size != buildSiteComponent.Size)
                {
                    continue;
                }

                // Returns null for types with no option class for this faction. That logs an error
                // once per site on every call.
                var buildingOption = CreateBuildingOption(team, buildingType);
                if (buildingOption == null)
                {
                    UnityEngine.Debug.LogError("Could not create option for building " + buildingBlueprint.NameKey);
                    continue;
                }

                buildingOption.Reinitialize(team, teamBuildingContext, townBuildingContext, buildPlan, buildSite,
                    (ushort) adventureBuildingType);

                optionsToAddTo.Add(buildingOption);
            }
        }

        /// <summary>
        /// First resolves the faction-neutral types: generators, tower, research, special building
        /// and marketplace. Every other type is sent to a factory for the team's faction. Each
        /// faction factory maps only the six recruitment slots, and any other type returns null
        /// there.
        /// </summary>
        private AbstractBuildingOption CreateBuildingOption(ITeamState team, ConvertTownBuildingType buildingType)
        {
            switch (buildingType)
            {
                case ConvertTownBuildingType.SmallGoldGenerator1:
                    return _aiPool.Option.Take<SmallGoldGenerator1BuildingOption>();
                case ConvertTownBuildingType.SmallWoodGenerator1:
                    return _aiPool.Option.Take<SmallWoodGenerator1BuildingOption>();
                case ConvertTownBuildingType.SmallStoneGenerator1:
                    return _aiPool.Option.Take<SmallStoneGenerator1BuildingOption>();
                case ConvertTownBuildingType.SmallTower1:
                    return _aiPool.Option.Take<SmallTower1BuildingOption>();
                case ConvertTownBuildingType.LargeResearch1:
                    return _aiPool.Option.Take<LargeResearch1BuildingOption>();
                case ConvertTownBuildingType.LargeResearch2:
                    return _aiPool.Option.Take<LargeResearch2BuildingOption>();
                case ConvertTownBuildingType.SmallSpecialBuilding1:
                    return _aiPool.Option.Take<SmallSpecialBuilding1BuildingOption>();
                case ConvertTownBuildingType.MediumMarketPlace1:
                    return _aiPool.Option.Take<MediumMarketPlace1BuildingOption>();
                default:
                    // Derived from the team's faction index. Factions other than the four handled
                    // below log an error and get no option.
                    var factionType = team.FactionIndex.GetFactionTypeFromIndex();
                    switch (factionType)
                    {
                        case FactionTypes.Arleon:
                            return CreateArleonBuildingOption(team, buildingType);
                        case FactionTypes.Loth:
                            return CreateLothBuildingOption(team, buildingType);
                        case FactionTypes.Barya:
                            return CreateBaryaBuildingOption(team, buildingType);
                        case FactionTypes.Rana:
                            return CreateRanaBuildingOption(team, buildingType);
                        default:
                            UnityEngine.Debug.LogError(string.Format(
                                "Failed to create AI building options for faction:{0}. AI will probably not work for this faction, or significantly worse than other factions.",
                                factionType));

                            return null;
                    }
            }
        }

        /// <summary>
        /// Guarded because its mapping is only valid for Arleon. The check compares the raw faction
        /// index with the enum's integer value. Recruitment slots map to Arleon option classes, and
        /// any other type returns null without logging.
        /// </summary>
        private AbstractBuildingOption CreateArleonBuildingOption(ITeamState team, ConvertTownBuildingType buildingType)
        {
            // Reached only through CreateBuildingOption after the faction switch, so this guard
            // only fails if the index conversion and this integer comparison disagree.
            if (team.FactionIndex != (int) FactionTypes.Arleon)
            {
                UnityEngine.Debug.LogError("Trying to create Arleon building option for another faction!");
                return null;
            }

            switch (buildingType)
            {
                case ConvertTownBuildingType.SmallRecruitment1:
                    return _aiPool.Option.Take<PeasantHutBuildingOption>();
                case ConvertTownBuildingType.SmallRecruitment2:
                    return _aiPool.Option.Take<TavernBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment1:
                    return _aiPool.Option.Take<BarracksBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment2:
                    return _aiPool.Option.Take<FaeyGroveBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment3:
                    return _aiPool.Option.Take<CastleBuildingOption>();
                case ConvertTownBuildingType.LargeRecruitment1:
                    return _aiPool.Option.Take<FaeyCourtBuildingOption>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same slot mapping pattern as the Arleon factory, applied to Loth option classes. Types
        /// outside the six recruitment slots return null without logging.
        /// </summary>
        private AbstractBuildingOption CreateLothBuildingOption(ITeamState team, ConvertTownBuildingType buildingType)
        {
            if (team.FactionIndex != (int) FactionTypes.Loth)
            {
                UnityEngine.Debug.LogError("Trying to create Loth building option for another faction!");
                return null;
            }

            switch (buildingType)
            {
                case ConvertTownBuildingType.SmallRecruitment1:
                    return _aiPool.Option.Take<RatWarrenBuildingOption>();
                case ConvertTownBuildingType.SmallRecruitment2:
                    return _aiPool.Option.Take<CryptBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment1:
                    return _aiPool.Option.Take<AurelianSanctumBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment2:
                    return _aiPool.Option.Take<MausoleumBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment3:
                    return _aiPool.Option.Take<LaboratoryBuildingOption>();
                case ConvertTownBuildingType.LargeRecruitment1:
                    return _aiPool.Option.Take<SummoningCircleBuildingOption>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same slot mapping pattern, applied to Barya option classes. The same guard applies, and
        /// types outside the six recruitment slots return null.
        /// </summary>
        private AbstractBuildingOption CreateBaryaBuildingOption(ITeamState team, ConvertTownBuildingType buildingType)
        {
            if (team.FactionIndex != (int) FactionTypes.Barya)
            {
                UnityEngine.Debug.LogError("Trying to create Barya building option for another faction!");
                return null;
            }

            switch (buildingType)
            {
                case ConvertTownBuildingType.SmallRecruitment1:
                    return _aiPool.Option.Take<PipersPostBuildingOption>();
                case ConvertTownBuildingType.SmallRecruitment2:
                    return _aiPool.Option.Take<DreathDenBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment1:
                    return _aiPool.Option.Take<MercenaryQuartersBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment2:
                    return _aiPool.Option.Take<FortaliceBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment3:
                    return _aiPool.Option.Take<WorkshopBuildingOption>();
                case ConvertTownBuildingType.LargeRecruitment1:
                    return _aiPool.Option.Take<FactoryBuildingOption>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same slot mapping pattern, applied to Rana option classes. The same guard applies, and
        /// types outside the six recruitment slots return null.
        /// </summary>
        private AbstractBuildingOption CreateRanaBuildingOption(ITeamState team, ConvertTownBuildingType buildingType)
        {
            if (team.FactionIndex != (int) FactionTypes.Rana)
            {
                UnityEngine.Debug.LogError("Trying to create Rana building option for another faction!");
                return null;
            }

            switch (buildingType)
            {
                case ConvertTownBuildingType.SmallRecruitment1:
                    return _aiPool.Option.Take<LeanToBuildingOption>();
                case ConvertTownBuildingType.SmallRecruitment2:
                    return _aiPool.Option.Take<FetishPilesBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment1:
                    return _aiPool.Option.Take<MudHutsBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment2:
                    return _aiPool.Option.Take<BeastCorralBuildingOption>();
                case ConvertTownBuildingType.MediumRecruitment3:
                    return _aiPool.Option.Take<ChelunsSanctuaryBuildingOption>();
                case ConvertTownBuildingType.LargeRecruitment1:
                    return _aiPool.Option.Take<SmolderingCaveBuildingOption>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps the table type of a town or settlement entity to its upgrade option. Only Town,
        /// SmallSettlement and LargeSettlement have a class, and every other type returns null.
        /// </summary>
        private AbstractBuildingOption CreateTownOrSettlementUpgradeOption(ConvertTownBuildingType buildingType)
        {
            switch (buildingType)
            {
                case ConvertTownBuildingType.Town:
                    return _aiPool.Option.Take<TownBuildingOption>();
                case ConvertTownBuildingType.SmallSettlement:
                    return _aiPool.Option.Take<SmallSettlementBuildingOption>();
                case ConvertTownBuildingType.LargeSettlement:
                    return _aiPool.Option.Take<LargeSettlementBuildingOption>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Safe to call every time: a new object is added only when none exists for the team. The
        /// object then stays on the blackboard across later calls, along with any reservations it
        /// records.
        /// </summary>
        private void CreateBlackboardObject(ITeamState team)
        {
            var blackboardObject = _decisionInput.Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o =>
                o.TeamId == team.Id);
            if (blackboardObject == null)
            {
                _decisionInput.Blackboard.AddObject(new BuildingBlackboardObject(team.Id));
            }
        }

        /// <summary>
        /// Collects owned entities in the order the facade returns them. That order decides which
        /// town or settlement GetOptions treats as main.
        /// </summary>
        private TeamBuildingContext CreateTeamBuildingContext(ITeamState team)
        {
            var commander = CalculateMainCommander(team);
            var towns = new List<IMapEntity>();
            foreach (var town in _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id,
                MapEntityCategory.Town))
            {
                towns.Add(town);
            }

            var smallSettlements = new List<IMapEntity>();
            var largeSettlements = new List<IMapEntity>();
            foreach (var settlement in
                _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id,
                    MapEntityCategory.Settlement))
            {
                switch (settlement.GetComponent<ISettlementComponent>().Type)
                {
                    case SettlementType.Small:
                        smallSettlements.Add(settlement);
                        break;
                    case SettlementType.Large:
                        largeSettlements.Add(settlement);
                        break;
                    default:
                        // A settlement type other than Small or Large throws here, which aborts
                        // the whole GetOptions call for the team.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return new TeamBuildingContext(commander, towns, largeSettlements, smallSettlements);
        }

        /// <summary>
        /// Sorts the enabled children of the town or settlement into build sites and buildings,
        /// grouped by size. Children with an unlisted size value are dropped.
        /// </summary>
        private TownBuildingContext CreateTownBuildingContext(
            IMapEntity townOrSettlement,
            TeamBuildingContext teamBuildingContext)
        {
            var smallBuildSites = new List<IMapEntity>();
            var mediumBuildSites = new List<IMapEntity>();
            var largeBuildSites = new List<IMapEntity>();
            
            var smallBuildings = new List<IMapEntity>();
            var mediumBuildings = new List<IMapEntity>();
            var largeBuildings = new List<IMapEntity>();

            foreach (var child in _adventureFacade.MapEntities.GetChildEntities(townOrSettlement.Id))
            {
                if (child.IsEnabled == false)
                {
                    continue;
                }

                // Checked first, so a child that has both components counts only as a build site.
                if (child.TryGetComponent<IIsBuildSiteComponent>(out var buildsiteComponent))
                {
                    switch (buildsiteComponent.Size)
                    {
                        case BuildSiteSize.Small:
                            smallBuildSites.Add(child);
                            break;
                        case BuildSiteSize.Medium:
                            mediumBuildSites.Add(child);
                            break;
                        case BuildSiteSize.Large:
                            largeBuildSites.Add(child);
                            break;
                        default:
                            break;
                    }
                }
                else if (child.TryGetComponent<IIsBuildingComponent>(out var buildingComponent))
                {
                    switch (buildingComponent.Size)
                    {
                        case BuildSiteSize.Small:
                            smallBuildings.Add(child);
                            break;
                        case BuildSiteSize.Medium:
                            mediumBuildings.Add(child);
                            break;
                        case BuildSiteSize.Large:
                            largeBuildings.Add(child);
                            break;
                        default:
                            break;
                    }
                }
            }

            return new TownBuildingContext(
                smallBuildSites,
                mediumBuildSites,
                largeBuildSites,
                smallBuildings,
                mediumBuildings,
                largeBuildings);
        }
    }
}
