/*
 * Decides, for one team, whether to construct a blueprint on an empty build site, raise the level
 * of an existing building, or raise a town's walls, and then carries out that choice. One of the
 * two Reinitialize overloads fills the shared fields and subscribes HandleConsiderationCalculated.
 * InitConsiderations then registers the scoring rules, and the handler keeps a running score and
 * multiplier that GetPriority turns into a budget priority. While scoring, the "Needs building"
 * and "Can afford" rules set flags and resource tables. Execute reads those to buy, trade for
 * resources, reserve budget, or post needs on the team's building blackboard. Reset must run
 * before the object is reinitialized again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Ai.Adventure.Decision;
using SongsOfConquest.Common.Ai.Hud;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Entities.Adventure.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Common.Adventure;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Subclasses supply BuildingType, CanSaveFor and AdditionalConsiderations, and may call
    /// SetBaseScore. Everything else is shared by all building options.
    /// </summary>
    public abstract class AbstractBuildingOption : PoolableAdventureOption,
        IReinitializable<ITeamState, TeamBuildingContext, TownBuildingContext, BuildPlan, IMapEntity, ushort>,
        IAiOptionDebugDetails
    {
        /// <summary>
        /// Picks which pooled action Execute runs and where cost and requirements come from: the
        /// next level's definition for level-ups, or the blueprint's building component for new
        /// buildings. It also picks whether _building or _buildSite is the target entity.
        /// </summary>
        protected enum OptionType
        {
            BuildOnBuildSite,
            LevelUp,
            LevelUpWalls
        }

        /// <summary>
        /// CanSpend checks a cost against the team's budget at a given priority. Add reserves part
        /// of a cost for later rounds.
        /// </summary>
        [Inject] private PriorityBudget _budget;
        [Inject] private AiResourceTrader _resourceTrader;

        /// <summary>
        /// A missing prerequisite or a shortfall the team can cover next round still counts as
        /// executable, so Execute can post the need or reserve budget. Wall upgrades accept only
        /// the next-round shortfall.
        /// </summary>
        public override bool CanExecute
        {
            get
            {
                if (_optionType == OptionType.LevelUpWalls)
                {
                    // A building already at its top level fails here; for example, level 3 of 3
                    // gives a next level of 4.
                    if (_nextLevel > _maxLevel)
                        return false;

                    ValidationResult canLevelUpWalls = _adventureFacade.Commands.CanLevelUpMapEntityWalls(_building.Id);
                    if (canLevelUpWalls.success)
                        return true;

                    // If we have enough resources to wait for next round then we want to be seen as able to execute
                    if (canLevelUpWalls.errorCode == ValidationErrors.InsufficientResourcesNextRound)
                        return true;  
                    
                    return false;
                }
                
                if (_optionType == OptionType.LevelUp)
                {
                    if (_nextLevel > _maxLevel)
                        return false;

                    // Level-ups are judged by RequiredBuildingsNotMet, while new buildings further
                    // down are judged by BuildingRequirementsNotMet.
                    ValidationResult canLevelUp = _adventureFacade.Commands.CanLevelUpMapEntity(_building.Id);
                    if (canLevelUp.success)
                        return true;

                    switch (canLevelUp.errorCode)
                    {
                        // If we have enough resources to wait for next round then we want to be seen as able to execute
                        case ValidationErrors.InsufficientResourcesNextRound:
                        // If we need more buildings we want to identify that later
                        case ValidationErrors.RequiredBuildingsNotMet:
                            return true;
                    }
                    
                    return false;
                }
                
                ValidationResult canBuild =
                    _adventureFacade.Commands.CanBuildOnBuildSite(_buildSite.Id, _buildingBlueprintId);
                if (canBuild.success)
                    return true;

                switch (canBuild.errorCode)
                {
                    // If we have enough resources to wait for next round then we want to be seen as able to execute
                    case ValidationErrors.InsufficientResourcesNextRound:
                    // If we need more buildings we want to identify that later
                    case ValidationErrors.BuildingRequirementsNotMet:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Caps how much of each resource may be missing after adding stock and next-round income;
        /// above the cap, "Can afford" discards the option. Gold is capped at 0, so any gold
        /// shortfall discards it. For example, a cost of 40 wood against 20 in stock plus 10 income
        /// leaves 10 missing, which is under 15 and is kept as a need. Every resource type that can
        /// appear in a cost must be a key here, because the table is read with the indexer.
        /// </summary>
        private readonly Dictionary<ResourceType, int> _maxNeededResources = new()
        {
            { ResourceType.Gold, 0 },
            { ResourceType.Stone, 15 },
            { ResourceType.Wood, 15 },
            { ResourceType.AncientAmber, 15 },
            { ResourceType.Glimmerweave, 15 },
            { ResourceType.CelestialOre, 15 }
        };

        public override int InitialPoolCount => 32;

        /// <summary>
        /// Caps on filled medium and large sites in a town or large settlement. The two
        /// build-site-needed rules use them, and the city-limit rule reuses TownMaxLargeBuildSites
        /// as a per-type cap for every size.
        /// </summary>
        private const int TownMaxLargeBuildSites = 2;
        private const int TownMaxMediumBuildSites = 3;

        private const int LargeSettlementMaxLargeBuildSites = 1;
        private const int LargeSettlementMaxMediumBuildSites = 2;

        protected readonly ICommonAdventureFacade _adventureFacade;
        protected readonly IConvertTownTable _convertTownTable;

        /// <summary>
        /// The fields from here on are refilled by Reinitialize and cleared by Reset, so one pooled
        /// instance can serve many options in turn.
        /// </summary>
        protected OptionType _optionType = OptionType.BuildOnBuildSite;
        protected ITeamState _team;
        protected TeamBuildingContext _teamBuildingContext;
        protected TownBuildingContext _townBuildingContext;

        protected IMapEntity _townOrSettlement;
        /// <summary>
        /// Cached in ReinitializeInternal and exposed to subclasses through
        /// GetTownOrSettlementLevel.
        /// </summary>
        protected int _townOrSettlementLevel;

        protected BuildPlan _buildPlan;

        /// <summary>
        /// Set only for a new building. For level-ups, _building is used instead, and _buildSite
        /// stays null.
        /// </summary>
        protected IMapEntity _buildSite;
        protected ushort _buildingBlueprintId;
        protected IMapEntityBlueprint _buildingBlueprint;
        protected IsBuildingComponent _buildingComponent;

        protected IMapEntity _building;
        /// <summary>
        /// Left null for wall upgrades, which read their levels from the walls component instead.
        /// </summary>
        protected ILevelComponent _levelComponent;
        protected MapEntityLevelDefinition _levelDefinition;
        /// <summary>
        /// Level that would be reached. It is 1 for a new building, and the current level plus one
        /// for level-ups.
        /// </summary>
        protected int _nextLevel;
        protected int _maxLevel;

        /// <summary>
        /// Filled by "Needs building" with (blueprint id, minimum level) pairs that the town lacks.
        /// Execute posts them to the blackboard.
        /// </summary>
        private bool _needsBuilding;
        private List<(ushort, int)> _neededBuildings = new();

        /// <summary>
        /// Set by "Can afford": stock plus one round of income covers every cost entry.
        /// </summary>
        private bool _canAffordNextRound;
        /// <summary>
        /// Set by "Can afford" when at least one resource is still short after income; the
        /// shortfalls go into _neededResources.
        /// </summary>
        private bool _needsResources;

        /// <summary>
        /// Amounts taken from current stock that Execute adds to the budget. Cleared whenever any
        /// resource is short, so only a complete reservation is ever made.
        /// </summary>
        private Dictionary<ResourceType, int> _reservedResources = new();
        private Dictionary<ResourceType, int> _neededResources = new();

        private float _baseScore;
        /// <summary>
        /// Running sum and product built by HandleConsiderationCalculated. GetPriority reads them,
        /// not the Score property.
        /// </summary>
        private float _score;
        private float _multiplier;

        /// <summary>
        /// Only the action that matches _optionType is taken from the pool. The other two stay
        /// null.
        /// </summary>
        private AiBuildOnBuildSiteAction BuildOnBuildSiteAction { get; set; }
        private AiLevelUpBuildingAction LevelUpBuildingAction { get; set; }
        private AiLevelUpWallsBuildingAction LevelUpWallsBuildingAction { get; set; }
        
        private string _buildingName;

        /// <summary>
        /// Facade and table arrive through the constructor; the budget and trader are
        /// field-injected.
        /// </summary>
        protected AbstractBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
        {
            _adventureFacade = adventureFacade;
            _convertTownTable = convertTownTable;
        }

        /// <summary>
        /// Sets up a build-on-site option. The town or settlement is taken as the parent entity of
        /// the build site. _townOrSettlement and _buildingBlueprint must be set before
        /// ReinitializeInternal, which reads both.
        /// </summary>
        public void Reinitialize(ITeamState team, TeamBuildingContext teamBuildingContext,
            TownBuildingContext townBuildingContext, BuildPlan buildPlan, IMapEntity buildSite,
            ushort buildingBlueprintId)
        {
            _team = team;
            _teamBuildingContext = teamBuildingContext;
            _townBuildingContext = townBuildingContext;
            _buildPlan = buildPlan;

            _buildSite = buildSite;
            _buildingBlueprintId = buildingBlueprintId;

            _townOrSettlement = _adventureFacade.MapEntities.GetParentEntity(_buildSite);
            _buildingBlueprint = _adventureFacade.MapEntities.GetBlueprint(_buildingBlueprintId);

            // Keeps only the text after the last slash of the name key; for example, "a/b/c"
            // becomes "c". Used in Name and in the Execute exception.
            _buildingName = _buildingBlueprint.NameKey.Split('/').Last();
            
            _nextLevel = 1;

            _optionType = OptionType.BuildOnBuildSite;
            ReinitializeInternal();
            BuildOnBuildSiteAction = AiPool.Action.Take<AiBuildOnBuildSiteAction>();
            BuildOnBuildSiteAction.Reinitialize(_team, _buildSite, buildingBlueprintId);
        }

        /// <summary>
        /// Sets up a level-up of a building or of its walls. If the building is itself a town or
        /// settlement, it is its own parent, so leveling the town core uses the town's own level
        /// and buildings list.
        /// </summary>
        public void Reinitialize(ITeamState team, TeamBuildingContext teamBuildingContext,
            TownBuildingContext townBuildingContext, BuildPlan buildPlan, IMapEntity building, bool forWalls = false)
        {
            _team = team;
            _teamBuildingContext = teamBuildingContext;
            _townBuildingContext = townBuildingContext;
            _buildPlan = buildPlan;

            _building = building;

            _townOrSettlement =
                (_building.Category == MapEntityCategory.Town || _building.Category == MapEntityCategory.Settlement)
                    ? _building : _adventureFacade.MapEntities.GetParentEntity(_building);

            if (forWalls)
            {
                // Walls take their blueprint from the faction's TownWallGate entry in the convert
                // table, but take their level, max level and level definition from the building's
                // walls component.
                IWallsComponent wallsComponent = _building.GetComponent<IWallsComponent>();
                AdventureMapEntities wallsBlueprint =
                    _convertTownTable.GetBuilding(team.FactionIndex, ConvertTownBuildingType.TownWallGate);
                // The table returns an AdventureMapEntities value, and that value is cast to a
                // ushort to serve as the blueprint id.
                _buildingBlueprintId = (ushort)wallsBlueprint;
                _buildingBlueprint = _adventureFacade.MapEntities.GetBlueprint(_buildingBlueprintId);

                _buildingName = _buildingBlueprint.NameKey.Split('/').Last();

                _nextLevel = wallsComponent.Level + 1;

                _maxLevel = wallsComponent.MaxLevel;

                // This definition is what GetCost and GetRequiredBuildings return for level-ups.
                _levelDefinition = wallsComponent.GetDefinition(_nextLevel);

                _optionType = OptionType.LevelUpWalls;
            }
            else
            {
                _levelComponent = _building.GetComponent<ILevelComponent>();
                _buildingBlueprintId = building.BlueprintId;
                _buildingBlueprint = _adventureFacade.MapEntities.GetBlueprint(_buildingBlueprintId);

                _buildingName = _buildingBlueprint.NameKey.Split('/').Last();

                _nextLevel = _levelComponent.Level + 1;

                _maxLevel = _levelComponent.MaxLevel;

                _levelDefinition = _levelComponent.GetDefinition(_nextLevel);

                _optionType = OptionType.LevelUp;
            }

            // Runs after the type-specific fields are set, because it reads _townOrSettlement and
            // _buildingBlueprint.
            ReinitializeInternal();

            if (_optionType == OptionType.LevelUpWalls)
            {
                LevelUpWallsBuildingAction = AiPool.Action.Take<AiLevelUpWallsBuildingAction>();
                LevelUpWallsBuildingAction.Reinitialize(_team, _building);
            }
            else
            {
                LevelUpBuildingAction = AiPool.Action.Take<AiLevelUpBuildingAction>();
                LevelUpBuildingAction.Reinitialize(_team, _building);
            }
        }

        /// <summary>
        /// Clears the per-evaluation state shared by both overloads and subscribes the score
        /// handler. Reset removes that subscription. Calling Reinitialize twice without a Reset in
        /// between would add the handler twice, so each consideration would be counted twice.
        /// </summary>
        private void ReinitializeInternal()
        {
            _townOrSettlementLevel = _townOrSettlement.GetComponent<ILevelComponent>().Level;

            // For level-ups, this is the existing building's own component. Only its Size is read,
            // and that only by rules that skip level-ups.
            _buildingComponent = _buildingBlueprint.GetComponentBlueprint<IsBuildingComponent>();

            _needsBuilding = false;
            _neededBuildings.Clear();

            _canAffordNextRound = false;
            // The resource tables are cleared through the utility rather than recreated; the "Can
            // afford" rule adds into their entries with +=.
            BuildingOptionUtility.ClearResources(ref _reservedResources);

            _needsResources = false;
            BuildingOptionUtility.ClearResources(ref _neededResources);

            // Default base score, added by the "Base score" rule unless a subclass calls
            // SetBaseScore. The multiplier starts at 1 so the product starts neutral.
            _baseScore = 0.25f;
            _score = 0f;
            _multiplier = 1f;
            OnConsiderationCalculated += HandleConsiderationCalculated;
        }
        

        /// <summary>
        /// Returns the instance to a blank pooled state. The two resource tables are not cleared
        /// here; ReinitializeInternal clears them on the next use.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _optionType = OptionType.BuildOnBuildSite;
            BuildOnBuildSiteAction = null;
            LevelUpBuildingAction = null;
            LevelUpWallsBuildingAction = null;
            _team = null;
            _teamBuildingContext = null;
            _townBuildingContext = null;
            _townOrSettlement = null;
            _townOrSettlementLevel = 0;
            _buildSite = null;
            _buildingBlueprintId = 0;
            _buildingBlueprint = null;
            _buildingComponent = null;
            _building = null;
            _levelComponent = null;
            _levelDefinition = null;
            _nextLevel = 0;
            _maxLevel = 0;
            _needsBuilding = false;
            _neededBuildings.Clear();
            _canAffordNextRound = false;
            _needsResources = false;
            _baseScore = 0f;
            _score = 0f;
            _multiplier = 0f;
            _buildingName = null;
            OnConsiderationCalculated -= HandleConsiderationCalculated;
        }

        /// <summary>
        /// Registration order matters. "Needs building" sets _needsBuilding, which "Can afford"
        /// reads afterwards. Score and BreakEarly also stop at the first rejecting consideration,
        /// so cheap discards come first. Subclass rules are inserted through
        /// AdditionalConsiderations in the middle.
        /// </summary>
        protected override void InitConsiderations()
        {
            Consider("Already selected this round",
                _ =>
                {
                    // The building blackboard is shared by all of the team's options, and Execute
                    // records selections in it. A later option in the same town can therefore see
                    // earlier choices.
                    BuildingBlackboardObject buildingBlackboard =
                        Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);

                    // A new building is looked up by town and blueprint only. A level-up lookup
                    // also passes the specific building entity.
                    if (_optionType == OptionType.BuildOnBuildSite)
                    {
                        if (buildingBlackboard.HasSelectedBuildingOption(_townOrSettlement, _buildingBlueprintId))
                            return UtilityCalculation.ThrowAway;
                    }
                    else
                    {
                        if (buildingBlackboard.HasSelectedBuildingOptionOnBuildSite(_townOrSettlement, GetBuildingOrBuildSite(),
                                _buildingBlueprintId))
                            return UtilityCalculation.ThrowAway;
                    }

                    return UtilityCalculation.Indifferent;
                });

            // Applies only to new buildings whose blueprint has AI information. Reaching
            // maxNationCount owned copies of the blueprint across the team discards the option.
            Consider("Team limit on amount of buildings of this type", (input) =>
            {
                if(_optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls)
                    return UtilityCalculation.Indifferent;

                if (_buildingBlueprint.TryGetComponentBlueprint(out AiInformationComponent aiInfo))
                {
                    int builtCount = input.AdventureFacade.MapEntities.GetAllOwnedEntitiesOfType(_team.Id, _buildingBlueprintId).Count();

                    if (builtCount >= aiInfo.maxNationCount)
                    {
                        return UtilityCalculation.ThrowAway;
                    }
                }

                return UtilityCalculation.Indifferent;
            });

            // Counts the town's buildings of the same size that map to this option's BuildingType.
            // No existing copy is neutral. Any copy of the two first-level small wood and stone
            // generators discards the option. Three or more of a type discard it. A small type
            // with two or more copies discards it when the town has at most 4 small slots.
            // Otherwise the option scores 0, or -0.05 when more than one copy exists.
            Consider("City limit on amount of buildings of this type", (input) =>
            {
                if(_optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls)
                    return UtilityCalculation.Indifferent;

                int existingOfSameType = 0;

                List<IMapEntity> list = null;

                switch (_buildingComponent.Size)
                {
                    case BuildSiteSize.Small:
                        list = _townBuildingContext.SmallBuildings;
                        break;
                    case BuildSiteSize.Medium:
                        list = _townBuildingContext.MediumBuildings;
                        break;
                    case BuildSiteSize.Large:
                        list = _townBuildingContext.LargeBuildings;
                        break;
                    default:
                        UnityEngine.Debug.LogError("Invalid build site size in building consideration");
                        throw new ArgumentOutOfRangeException();
                }

                foreach (IMapEntity mapEntity in list)
                {
                    if (mapEntity.TryGetAdventureMapEntity(out AdventureMapEntities entity))
                    {
                        if (_convertTownTable.GetBuildingType(entity) == BuildingType)
                        {
                            existingOfSameType += 1;
                        }
                    }
                }

                if (existingOfSameType == 0)
                    return UtilityCalculation.Indifferent;

                if (BuildingType == ConvertTownBuildingType.SmallWoodGenerator1 ||
                    BuildingType == ConvertTownBuildingType.SmallStoneGenerator1)
                {
                    return UtilityCalculation.ThrowAway;
                }

                // With TownMaxLargeBuildSites at 2, a third copy of any type, of any size, is
                // discarded.
                if (existingOfSameType > TownMaxLargeBuildSites)
                    return UtilityCalculation.ThrowAway;

                if (_buildingComponent.Size == BuildSiteSize.Small)
                {
                    // Total small slots are the free sites plus the built ones. For example, 2
                    // free plus 2 built makes 4, so a third copy of a type is rejected.
                    int availableSiteCount = _townBuildingContext.SmallBuildSites.Count +
                                             _townBuildingContext.SmallBuildings.Count;
                    
                    // If the slots are more than half full and we already have another one of the same type, 
                    // we dont wanna build another one
                    if (existingOfSameType > 1 && availableSiteCount <= 4)
                        return UtilityCalculation.ThrowAway;
                }
                
                // A calculation is returned even with a score of 0. This makes the rule
                // non-indifferent, so it counts in Score.
                UtilityCalculation calculation = TakeCalculation();
                calculation.Score = 0;

                if (existingOfSameType > 1)
                    calculation.Score -= 0.05f;

                return calculation;
            });

            // Adds 0.25 when some earlier option posted this blueprint as a need through
            // AddNeededBuilding in Execute. The level passed is _nextLevel, which is 1 for a new
            // building.
            Consider("Required by another building", _ =>
            {
                BuildingBlackboardObject buildingBlackboard =
                    Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);

                if (!buildingBlackboard.NeedsBuilding(_townOrSettlement, _buildingBlueprintId, _nextLevel))
                {
                    return UtilityCalculation.Indifferent;
                }

                UtilityCalculation calculation = TakeCalculation();

                calculation.Score = 0.25f;
                return calculation;
            });

            // Guards the last free small slot, and only for new small buildings outside the
            // small-settlement plans. It acts only when this building would fill the final slot;
            // for example, in a town with 4 small slots, 3 of them built. In that case the option
            // survives only if it, or an existing small building, matches a small-size requirement
            // of a troop-producing medium building's next level.
            Consider("Small build site needed to upgrade medium building", (input) =>
            {
                if(_optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls)
                    return UtilityCalculation.Indifferent;

                if (_buildPlan == BuildPlan.MainSmallSettlement
                    || _buildPlan == BuildPlan.SmallSettlement
                    || _buildPlan == BuildPlan.AuxiliarySmallSettlement)
                    return UtilityCalculation.Indifferent;

                if (_buildingComponent.Size != BuildSiteSize.Small)
                    return UtilityCalculation.Indifferent;

                int existingBuildings = _townBuildingContext.SmallBuildings.Count;
                int availableSiteCount = _townBuildingContext.SmallBuildSites.Count + existingBuildings;
                // Maximum small slots: 4 in a town, 3 in any settlement.
                int maxSmallSiteCount = (_townOrSettlement.Category == MapEntityCategory.Town) ? 4 : 3;

                if (availableSiteCount != maxSmallSiteCount || existingBuildings + 1 != maxSmallSiteCount)
                    return UtilityCalculation.Indifferent;

                List<ConvertTownBuildingType> existingSmallBuildings = new List<ConvertTownBuildingType>();
                List<RequiredBuilding> smallRequirements = new List<RequiredBuilding>();

                foreach (IMapEntity building in _townBuildingContext.SmallBuildings)
                {
                    if (building.TryGetAdventureMapEntity(out AdventureMapEntities entity))
                    {
                        ConvertTownBuildingType buildingType = _convertTownTable.GetBuildingType(entity);
                        existingSmallBuildings.Add(buildingType);
                    }
                }

                int maxMediumSiteCount = (_townOrSettlement.Category == MapEntityCategory.Town) ? TownMaxMediumBuildSites : LargeSettlementMaxMediumBuildSites;
                // Once the medium sites are full, no medium upgrade path needs protecting, so the
                // rule steps aside.
                if (_townBuildingContext.MediumBuildings.Count >= maxMediumSiteCount)
                    return UtilityCalculation.Indifferent;

                int existingTroopMediumCount = 0;
                int upgradableTroopMediumCount = 0;

                foreach (IMapEntity building in _townBuildingContext.MediumBuildings)
                {
                    if (IsTroopBuilding(building))
                    {
                        existingTroopMediumCount++;

                        // The counter rises for troop buildings that have no level component or
                        // are already at max level. Only the others contribute the small
                        // requirements of their next level.
                        if (!building.TryGetComponent(out ILevelComponent buildingLevelComponent) ||
                            buildingLevelComponent.Level == buildingLevelComponent.MaxLevel)
                        {
                            upgradableTroopMediumCount++;
                        }
                        else
                        {
                            MapEntityLevelDefinition mediumNextLevel =
                                buildingLevelComponent.GetDefinition(buildingLevelComponent.Level + 1);

                            foreach (RequiredBuilding req in mediumNextLevel.Requirements.RequiredBuildings)
                            {
                                IMapEntityBlueprint reqBlueprint =
                                    _adventureFacade.MapEntities.GetBlueprint((ushort)req.entity);

                                if (reqBlueprint.TryGetComponentBlueprint(out IsBuildingComponent reqBuildingComponent) &&
                                    reqBuildingComponent.Size == BuildSiteSize.Small)
                                {
                                    smallRequirements.Add(req);
                                }
                            }
                        }
                    }
                }

                // With no troop-producing medium building, the last small slot is never spent on
                // this option.
                if (existingTroopMediumCount == 0)
                    return UtilityCalculation.ThrowAway;

                // Two or more such medium buildings with no pending small requirement leave the
                // option neutral.
                if (upgradableTroopMediumCount >= 2 && !smallRequirements.Any())
                    return UtilityCalculation.Indifferent;

                foreach (RequiredBuilding req in smallRequirements)
                {
                    ConvertTownBuildingType reqType = _convertTownTable.GetBuildingType(req.entity);

                    if (reqType == BuildingType || existingSmallBuildings.Contains(reqType))
                        return UtilityCalculation.Indifferent;
                }

                return UtilityCalculation.ThrowAway;
            });

            // Same guard one size up: the last free medium slot is kept for a medium building that
            // a troop-producing large building's next level needs. Here a single large building
            // with no pending medium requirement is enough to step aside.
            Consider("Medium build site needed to upgrade large building", (input) =>
            {
                if(_optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls)
                    return UtilityCalculation.Indifferent;

                if (_buildPlan == BuildPlan.MainSmallSettlement
                    || _buildPlan == BuildPlan.SmallSettlement
                    || _buildPlan == BuildPlan.AuxiliarySmallSettlement)
                    return UtilityCalculation.Indifferent;

                if (_buildingComponent.Size != BuildSiteSize.Medium)
                    return UtilityCalculation.Indifferent;

                int existingBuildings = _townBuildingContext.MediumBuildings.Count;
                int availableSiteCount = _townBuildingContext.MediumBuildSites.Count + existingBuildings;
                // Maximum medium slots: 3 in a town, 2 in any settlement, the same limits used by
                // the small-site rule above.
                int maxMediumSiteCount = (_townOrSettlement.Category == MapEntityCategory.Town) ? TownMaxMediumBuildSites : LargeSettlementMaxMediumBuildSites;

                if (availableSiteCount != maxMediumSiteCount || existingBuildings + 1 != maxMediumSiteCount)
                    return UtilityCalculation.Indifferent;

                List<ConvertTownBuildingType> existingMediumBuildings = new List<ConvertTownBuildingType>();
                List<RequiredBuilding> largeRequirements = new List<RequiredBuilding>();

                foreach (IMapEntity building in _townBuildingContext.MediumBuildings)
                {
                    if (building.TryGetAdventureMapEntity(out AdventureMapEntities entity))
                    {
                        ConvertTownBuildingType buildingType = _convertTownTable.GetBuildingType(entity);
                        existingMediumBuildings.Add(buildingType);
                    }
                }

                int maxLargeSiteCount = (_townOrSettlement.Category == MapEntityCategory.Town) ? TownMaxLargeBuildSites : LargeSettlementMaxLargeBuildSites;
                if (_townBuildingContext.LargeBuildings.Count >= maxLargeSiteCount)
                    return UtilityCalculation.Indifferent;

                int existingTroopLargeCount = 0;
                int upgradableTroopLargeCount = 0;

                foreach (IMapEntity building in _townBuildingContext.LargeBuildings)
                {
                    if (IsTroopBuilding(building))
                    {
                        existingTroopLargeCount++;

                        if (!building.TryGetComponent(out ILevelComponent buildingLevelComponent) ||
                            buildingLevelComponent.Level == buildingLevelComponent.MaxLevel)
                        {
                            upgradableTroopLargeCount++;
                        }
                        else
                        {
                            MapEntityLevelDefinition largeNextLevel =
                                buildingLevelComponent.GetDefinition(buildingLevelComponent.Level + 1);

                            foreach (RequiredBuilding req in largeNextLevel.Requirements.RequiredBuildings)
                            {
                                IMapEntityBlueprint reqBlueprint =
                                    _adventureFacade.MapEntities.GetBlueprint((ushort)req.entity);

                                if (reqBlueprint.TryGetComponentBlueprint(out IsBuildingComponent reqBuildingComponent) &&
                                    reqBuildingComponent.Size == BuildSiteSize.Medium)
                                {
                                    largeRequirements.Add(req);
                                }
                            }
                        }
                    }
                }

                if (existingTroopLargeCount == 0)
                    return UtilityCalculation.ThrowAway;

                if (upgradableTroopLargeCount >= 1 && !largeRequirements.Any())
                    return UtilityCalculation.Indifferent;

                foreach (RequiredBuilding req in largeRequirements)
                {
                    ConvertTownBuildingType reqType = _convertTownTable.GetBuildingType(req.entity);

                    if (reqType == BuildingType || existingMediumBuildings.Contains(reqType))
                        return UtilityCalculation.Indifferent;
                }

                return UtilityCalculation.ThrowAway;
            });

            // Prefers more important places: a town adds 0.06, a large settlement 0.04 and a small
            // settlement 0.02. Any other category or settlement type throws.
            Consider("Importance of town or settlement", _ =>
            {
                float score = 0f;

                switch (_townOrSettlement.Category)
                {
                    case MapEntityCategory.Town:
                        score += 0.06f;
                        break;
                    case MapEntityCategory.Settlement:
                        switch (_townOrSettlement.GetComponent<ISettlementComponent>().Type)
                        {
                            case SettlementType.Small:
                                score += 0.02f;
                                break;
                            case SettlementType.Large:
                                score += 0.04f;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        break;
                    default:
                        UnityEngine.Debug.LogError(
                            $"{GetType().Name} could not determine if map entity with Id:{_townOrSettlement.Id} ({_townOrSettlement.Category}) is a town or a settlement");
                        throw new ArgumentOutOfRangeException();
                }

                UtilityCalculation calculation = TakeCalculation();
                calculation.Score = score;

                return calculation;
            });

            // Adds 0.01 for each building already in the town or settlement; for example, 7
            // buildings add 0.07. This favours developing places that are already developed.
            Consider("Other buildings already built here", (input) =>
            {
                UtilityCalculation calculation = TakeCalculation();
                calculation.Score = _townBuildingContext.Buildings.Count * 0.01f;
                return calculation;
            });
            
            // Subclass rules run here: after the generic limits and bonuses, but before the base
            // score and the requirement and affordability checks.
            AdditionalConsiderations();
            
            // Gives ordinary level-ups a 0.01 edge, since they do not use up a build site. Wall
            // upgrades and new buildings are left neutral.
            Consider("No build site required", (input) =>
            {
                if(_optionType != OptionType.LevelUp)
                    return UtilityCalculation.Indifferent;

                UtilityCalculation calculation = TakeCalculation();
                calculation.Score = 0.01f;
                return calculation;
            });
            
            Consider("Base score", (input) =>
            {
                UtilityCalculation calculation = TakeCalculation();
                calculation.Score = _baseScore;
                return calculation;
            });

            // Checks each required building against the town's buildings: the entity must match
            // and its level must reach minLevel, where a building without a level component counts
            // as level 0. For example, a requirement of level 2 against an existing level 1 copy
            // is missing. Each missing requirement is recorded as the blueprint id plus the
            // minimum level. If anything is missing and the subclass cannot save for it, the
            // option is discarded.
            Consider("Needs building", (input) =>
            {
                if(_optionType == OptionType.LevelUpWalls)
                    return UtilityCalculation.Indifferent;

                RequiredBuilding[] requiredBuildings = GetRequiredBuildings();
                
                if (requiredBuildings.Length == 0)
                    return UtilityCalculation.Indifferent;

                foreach (RequiredBuilding requiredBuilding in requiredBuildings)
                {
                    bool found = false;
                    foreach (IMapEntity building in _townBuildingContext.Buildings)
                    {
                        if (building.TryGetAdventureMapEntity(out AdventureMapEntities entity))
                        {
                            if (entity == requiredBuilding.entity)
                            {
                                int level = 0;
                                if (building.TryGetComponent(out ILevelComponent levelComponent))
                                {
                                    level = levelComponent.Level;
                                }

                                if (level >= requiredBuilding.minLevel)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!found)
                    {
                        IMapEntityBlueprint blueprint =
                            _adventureFacade.MapEntities.GetBlueprint((ushort)requiredBuilding.entity);
                        _neededBuildings.Add((blueprint.Id, requiredBuilding.minLevel));
                        _needsBuilding = true;
                    }
                }

                // When the option may wait, it stays alive with _needsBuilding set. Execute then
                // only posts the needs instead of buying.
                if (_needsBuilding && !CanSaveFor)
                    return UtilityCalculation.ThrowAway;

                return UtilityCalculation.Indifferent;
            });

            // Skipped when a building is missing, since Execute will not buy in that case. If the
            // budget allows spending now, the rule is neutral. Otherwise it either discards the
            // option or works out, per cost entry, whether stock plus one round of income covers
            // that entry.
            Consider("Can afford", (_) =>
            {
                if (_needsBuilding)
                    return UtilityCalculation.Indifferent;

                // The priority comes from the score and multiplier that
                // HandleConsiderationCalculated has built up from the earlier considerations.
                uint priority = GetPriority();
                Cost totalCost = GetCost();

                if (_budget.CanSpend(_team, totalCost, priority))
                    return UtilityCalculation.Indifferent;

                if (!CanSaveFor)
                    return UtilityCalculation.ThrowAway;

                _canAffordNextRound = true;

                // For example, take a cost of 30 wood and 10 stone, with 20 wood in stock, 5 wood
                // income and 12 stone. Wood is short by 5, which is under the cap, so 5 wood is
                // recorded as needed. Stone would reserve 10, but that reservation is then cleared
                // because wood is short.
                foreach (Cost.CostEntry costEntry in totalCost.CostEntries)
                {
                    int resourceCount = _team.Resources.GetResource(costEntry.Type).Amount;
                    int incomeCount = _adventureFacade.Teams.GetIncome(_team.Id, costEntry.Type).Amount;
                    int currentAmount = resourceCount + incomeCount;
                    if (currentAmount < costEntry.Amount)
                    {
                        _canAffordNextRound = false;

                        int missing = costEntry.Amount - currentAmount;

                        // A shortfall above the per-resource cap discards the option, even though
                        // resources already recorded as needed stay in _neededResources.
                        if ((missing > _maxNeededResources[costEntry.Type]))
                            return UtilityCalculation.ThrowAway;

                        _neededResources[costEntry.Type] += missing;
                        _needsResources = true;
                    }
                    else
                    {
                        // Only current stock is reserved, never expected income. For example, a
                        // cost of 30 with 20 in stock and 15 income reserves 20.
                        _reservedResources[costEntry.Type] += Math.Min(resourceCount, costEntry.Amount);
                    }
                }

                // Can not reserve resources if not all required resources are included
                if (_needsResources)
                {
                    BuildingOptionUtility.ClearResources(ref _reservedResources);
                }

                return UtilityCalculation.Indifferent;
            });
        }

        /// <summary>
        /// Lets a subclass replace the 0.25 default that the "Base score" rule adds.
        /// </summary>
        protected void SetBaseScore(float baseScore)
        {
            _baseScore = baseScore;
        }

        /// <summary>
        /// Skips indifferent considerations. Once one has a zero multiplier, the loop stops at the
        /// next non-indifferent one and the score is 0. Otherwise the result is the sum of base
        /// scores times the product of multipliers; for example, base scores 0.06, 0.25 and 0.05
        /// with multipliers 1, 1 and 2 give 0.36 × 2 = 0.72. If every consideration is indifferent,
        /// a warning is logged and 0 is returned.
        /// </summary>
        public override float Score
        {
            get
            {
                bool found = false;
                bool fail = false;

                List<IAiConsideration> orderedConsiderations = new List<IAiConsideration>(Considerations.Count);
                foreach (IAiConsideration consideration in Considerations)
                {

                    if (consideration.IsIndifferent)
                    {
                        continue;
                    }

                    found = true;
                    if (fail)
                    {
                        break;
                    }

                    if (consideration.Multiplier == 0)
                    {
                        fail = true;
                        continue;
                    }

                    orderedConsiderations.Add(consideration);
                }

                if (!found)
                {
                    UnityEngine.Debug.LogWarning("No valid scores from any consideration to use when calculating end score for option");
                    return 0f;
                }

                if (fail)
                {
                    return 0f;
                }

                float score = 0f;
                float multiplier = 1f;
                foreach (IAiConsideration consideration in orderedConsiderations)
                {
                    score += consideration.BaseScore;
                    multiplier *= consideration.Multiplier;
                }

                return score * multiplier;
            }
        }
        
        /// <summary>
        /// Reports true only in AllConsiderations mode, and only for a non-indifferent
        /// consideration whose multiplier is zero, that is, a rejection.
        /// </summary>
        protected override bool BreakEarly(IAiConsideration consideration)
        {
            return Mode == OptionCalculationMode.AllConsiderations
                   && !consideration.IsIndifferent
                   && consideration.Multiplier == 0;
        }

        /// <summary>
        /// Keeps the running sum and product that GetPriority uses. A zero multiplier resets both
        /// to 0. After that, later scores still add to _score, but the product stays 0.
        /// </summary>
        private void HandleConsiderationCalculated(IAiConsideration consideration)
        {
            // Indifferent scores are ignored.
            if (consideration.IsIndifferent)
                return;

            // If any score is 0 the overall score is 0 and we stop calculating.
            if (consideration.Multiplier == 0)
            {
                _score = 0f;
                _multiplier = 0f;
                return;
            }

            _score += consideration.BaseScore;
            _multiplier *= consideration.Multiplier;
        }

        /// <summary>
        /// Handles the cases in a fixed order. A missing building means the needs are posted and
        /// the option is marked selected, with nothing bought. Otherwise it buys the item:
        /// directly, or after trading when "Can afford" flagged a shortfall. If it cannot buy but
        /// the team can afford the cost next round, it reserves budget and the build site. If
        /// resources are short, it posts them as needs. Any other case throws.
        /// </summary>
        public override Async Execute()
        {
            uint priority = GetPriority();

            Cost totalCost = GetCost();

            if (_needsBuilding)
            {
                BuildingBlackboardObject buildingBlackboard =
                    Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);

                // Each entry is a blueprint id with its minimum level, and is what the "Required
                // by another building" rule later reads.
                foreach ((ushort, int) neededBuilding in _neededBuildings)
                {
                    buildingBlackboard.AddNeededBuilding(_townOrSettlement, neededBuilding.Item1, neededBuilding.Item2);
                }

                buildingBlackboard.AddSelectedBuildingOption(_townOrSettlement, GetBuildingOrBuildSite(), _buildingBlueprintId);
                return Async.MakePrecompleted();
            }

            bool canPurchase = false;

            // Simply try to purchase the building
            if (_budget.CanSpend(_team, totalCost, priority))
            {
                canPurchase = true;
            }
            else
            {
                // The trader is tried only when "Can afford" flagged a next-round or resource
                // shortfall. If neither flag is set, the option fails without trading.
                if ((_canAffordNextRound || _needsResources)
                    && PurchaseMissingResources(totalCost, priority))
                {
                    canPurchase = true;
                }
            }

            if (canPurchase)
            {
                // Checks the budget again after trading. A failure here is only logged, and the
                // action still runs.
                if (!_budget.CanSpend(_team, totalCost, priority))
                {
                    UnityEngine.Debug.LogError("Mismatch in logic when determining if building can be bought!");
                }

                if (_optionType == OptionType.LevelUpWalls)
                {
                    LevelUpWallsBuildingAction.Execute();
                }
                else if (_optionType == OptionType.LevelUp)
                {
                    LevelUpBuildingAction.Execute();
                }
                else
                {
                    BuildOnBuildSiteAction.Execute();
                }
            }
            else if (_canAffordNextRound)
            {
                // Builds a cost from the reserved stock amounts only. Entries of 0 are skipped,
                // and nothing is reserved when "Can afford" cleared the table.
                Cost reservableCost = new Cost();

                foreach (KeyValuePair<ResourceType, int> reservedResource in _reservedResources)
                {
                    if (reservedResource.Value > 0)
                    {
                        reservableCost.Append(reservedResource.Key, reservedResource.Value);
                    }
                }

                _budget.Add(_team, reservableCost, priority, BudgetCategory.Building);

                BuildingBlackboardObject buildingBlackboard =
                    Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);

                buildingBlackboard.AddSelectedBuildingOption(_townOrSettlement, GetBuildingOrBuildSite(),
                    _buildingBlueprintId);

                // Only a new building claims a build site. Level-ups occupy no new site.
                if (_optionType == OptionType.BuildOnBuildSite)
                {
                    buildingBlackboard.AddReservedBuildSite(_townOrSettlement, _buildSite);
                }
            }
            else if (_needsResources)
            {
                BuildingBlackboardObject buildingBlackboard =
                    Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);

                foreach (KeyValuePair<ResourceType, int> neededResource in _neededResources)
                {
                    if (neededResource.Value > 0)
                    {
                        buildingBlackboard.AddNeed(neededResource.Key, neededResource.Value);
                    }
                }

                buildingBlackboard.AddSelectedBuildingOption(_townOrSettlement, GetBuildingOrBuildSite(),
                    _buildingBlueprintId);
            }
            else
            {
                // Reached when buying is impossible and neither flag is set; for example, when
                // "Can afford" was neutral because the budget allowed the spend earlier, but it no
                // longer does.
                throw new ArgumentOutOfRangeException("Unhandled AI building option for " + _buildingName + "!");
            }

            return Async.MakePrecompleted();
        }

        private bool PurchaseMissingResources(Cost cost, uint priority)
        {
            return _resourceTrader.TryPurchaseMissingResources(_team, cost, priority, false);
        }

        /// <summary>
        /// Maps the accumulated score and multiplier onto budget priority levels, checking the
        /// highest threshold first; anything below AlmostNever gets Level_0. Both "Can afford" and
        /// Execute pass this priority to the budget.
        /// </summary>
        private uint GetPriority()
        {
            AiUtilityScore utilityScore = new AiUtilityScore(_score * _multiplier);

            if (utilityScore >= AiUtilityScore.Always)
            {
                return AiBudgetPriority.Level_95;
            }

            if (utilityScore >= AiUtilityScore.VeryOften)
            {
                return AiBudgetPriority.Level_85;
            }

            if (utilityScore >= AiUtilityScore.Often)
            {
                return AiBudgetPriority.Level_75;
            }

            if (utilityScore >= AiUtilityScore.Sometimes)
            {
                return AiBudgetPriority.Level_50;
            }

            if (utilityScore >= AiUtilityScore.Rarely)
            {
                return AiBudgetPriority.Level_25;
            }

            if (utilityScore >= AiUtilityScore.AlmostNever)
            {
                return AiBudgetPriority.Level_5;
            }

            return AiBudgetPriority.Level_0;
        }

        /// <summary>
        /// Level-ups and wall upgrades refer to the existing building; new buildings refer to the
        /// site.
        /// </summary>
        private IMapEntity GetBuildingOrBuildSite()
        {
            return _optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls ? _building : _buildSite;
        }

        /// <summary>
        /// Wall upgrades also read from _levelDefinition here, although "Needs building" skips
        /// them.
        /// </summary>
        private RequiredBuilding[] GetRequiredBuildings()
        {
            return _optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls
                ? _levelDefinition.Requirements.RequiredBuildings
                : _buildingComponent.Requirements.RequiredBuildings;
        }

        protected abstract ConvertTownBuildingType BuildingType { get; }

        /// <summary>
        /// The same cost feeds "Can afford", Execute, the trader and the budget reservation.
        /// </summary>
        protected Cost GetCost()
        {
            return _optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls
                ? _levelDefinition.Requirements.Cost
                : _buildingComponent.Requirements.Cost;
        }

        /// <summary>
        /// Zero-based index of the level being reached, so 0 for a new building.
        /// </summary>
        protected int GetLevelIndex()
        {
            return _nextLevel - 1;
        }

        protected int GetTownOrSettlementLevel()
        {
            return _townOrSettlementLevel;
        }

        /// <summary>
        /// A building counts as troop-producing if any of its income levels yields at least one
        /// troop, not only its current level.
        /// </summary>
        private bool IsTroopBuilding(IMapEntity building)
        {
            if (!building.TryGetComponent(out IIncomeGeneratorComponent incomeGeneratorComponent))
            {
                return false;
            }

            foreach (IncomeGeneratorLevelDefinition definition in incomeGeneratorComponent.IncomePerLevel)
            {
                if (definition.Definition.Troops.Length > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called from the middle of InitConsiderations, so the subclass rules sit between the
        /// generic bonuses and the base score.
        /// </summary>
        protected abstract void AdditionalConsiderations();

        /// <summary>
        /// When false, a missing building or a shortfall the budget cannot cover discards the
        /// option instead of letting it wait.
        /// </summary>
        protected abstract bool CanSaveFor { get; }

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        /// <summary>
        /// Reflects the flags from the most recent evaluation, checked in this order: missing
        /// building, missing resources, saving, then plain build or level-up.
        /// </summary>
        public override string Name
        {
            get
            {
                if (_optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls)
                {
                    if (_needsBuilding)
                    {
                        return $"Need required building to level up {_buildingName} at {_building.Position}";
                    }

                    if (_needsResources)
                    {
                        return $"Need resources to level up {_buildingName} at {_building.Position}";
                    }

                    if (_canAffordNextRound)
                    {
                        return $"Save resources to level up {_buildingName} at {_building.Position}";
                    }

                    return $"Level up {_buildingName} at {_building.Position}";
                }

                if (_needsBuilding)
                {
                    return $"Need required building to build {_buildingName} at {_buildSite.Position}";
                }

                if (_needsResources)
                {
                    return $"Need resources to build {_buildingName} at {_buildSite.Position}";
                }

                if (_canAffordNextRound)
                {
                    return $"Save resources to build {_buildingName} at {_buildSite.Position}";
                }

                return $"Build {_buildingName} at {_buildSite.Position}";
            }
        }

        public override byte Icon => (byte)IconImage.BuildingTab;

        public override int TeamId => _team.Id;

        /// <summary>
        /// Uses the same split as GetBuildingOrBuildSite: the building for upgrades, the site for
        /// new buildings.
        /// </summary>
        public override Vector2Int? Position => _optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls
            ? _building.Position
            : _buildSite.Position;
    }
}
