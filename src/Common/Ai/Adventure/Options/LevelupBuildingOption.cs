/*
 * Builds a utility-AI option that weighs how much a team wants to raise one building, or a town or
 * settlement itself, by one level, and runs that level-up through a pooled action. Reinitialize
 * fixes the team, the entity, the owning town or settlement and whether the entity is in the
 * team's build plan. InitConsiderations then adds a shared consideration that favours towns and
 * developed sites. It also adds either a single build-plan bonus or four needs-based
 * considerations: build sites, income, troop production and tower upgrades. CanExecute and Execute
 * both forward to the action taken in Reinitialize, so Reinitialize must come first.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using static SongsOfConquest.Common.Ai.AiBudget.BudgetArea;
using static Fennelia.UtilityAI.AiUtilityScoreExtensionMethods;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    [FactoryPriority(4)]
    public class LevelupBuildingOption : PoolableAdventureOption, IReinitializable<ITeamState, IMapEntity, bool, bool>, IAiOptionDebugDetails
    {
        /// <summary>
        /// These constants mark the "enough" point for the ratios below: two build sites, four
        /// affordable tower upgrades, and 5000 gold of town troop production. An income need under
        /// 0.1 is ignored.
        /// </summary>
        private const int AmpleAmountOfBuildSites = 2;
        private const int AmpleNumberOfTowerUpgradeCost = 4;
        private const float AmpleTroopProductionValueInTown = 5000;
        private const float IncomeNeedIgnoreLevel = 0.1f;

        private AiLevelUpBuildingAction _levelUpBuildingAction;

        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IConvertTownTable _convertTownTable;
        
        private ITeamState _team;
        private string _buildingName;
        private int _nextLevel;
        private IMapEntity _mapEntity;
        /// <summary>
        /// The entity itself when it is a town or settlement, otherwise its parent entity.
        /// Town-wide lookups such as child buildings, build plans and recruitable troops use this
        /// one.
        /// </summary>
        private IMapEntity _townOrSettlement;
        private bool _partOfBuildPlan;
        private bool _important;

        public override bool CanExecute => _levelUpBuildingAction.CanExecute;

        
        public LevelupBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
        {
            _adventureFacade = adventureFacade;
            _convertTownTable = convertTownTable;
        }

        public override int InitialPoolCount => 16;
        
        public void Reinitialize(ITeamState teamState, IMapEntity mapEntity, bool partOfBuildPlan, bool important = false)
        {
            _team = teamState;
            _mapEntity = mapEntity;
            _partOfBuildPlan = partOfBuildPlan;
            _important = important;
            
            _townOrSettlement = _mapEntity.Category == MapEntityCategory.Town || _mapEntity.Category == MapEntityCategory.Settlement
                ? _mapEntity
                : _adventureFacade.MapEntities.GetParentEntity(_mapEntity);
            
            var entityDetails = _adventureFacade.MapEntities.GetDetailsFromId(_mapEntity.Id);
            // Keeps only the text after the last slash of the name key, so a key like a/b/name
            // gives name. A key without a slash is kept whole.
            _buildingName = entityDetails.Description.NameKey.Split('/').Last();
            _nextLevel = entityDetails.CurrentLevel + 1;
            // A new action is taken from the pool on every reinitialization and set up for the
            // same team and entity. Execute and CanExecute rely on it.
            _levelUpBuildingAction = AiPool.Action.Take<AiLevelUpBuildingAction>();
            _levelUpBuildingAction.Reinitialize(_team, _mapEntity);
        }

        protected override void InitConsiderations()
        {
            Consider("Prioritize towns and already started projects", input =>
            {
                var calculation = TakeCalculation();

                // Towns start at Sometimes. Settlements start at Rarely with a multiplier bump by
                // size, and a settlement type other than Small or Large throws. Any other category
                // is logged and given a zero multiplier.
                switch (_townOrSettlement.Category)
                {
                    case MapEntityCategory.Town:
                        calculation.Score = AiUtilityScore.Sometimes;
                        break;
                    case MapEntityCategory.Settlement:
                        calculation.Score = AiUtilityScore.Rarely;

                        var settlementComponent = _townOrSettlement.GetComponent<ISettlementComponent>();

                        calculation.Multiplier += settlementComponent.Type switch
                        {
                            SettlementType.Small => 0.02f,
                            SettlementType.Large => 0.07f,
                            _ => throw new System.ArgumentOutOfRangeException()
                        };
                        break;
                    default:
                        UnityEngine.Debug.LogError($"{nameof(PurchaseBuildingAiOption)} could not determine if map entity with Id:{_townOrSettlement.Id} ({_townOrSettlement.Category}) is a town or a settlement");
                        calculation.Multiplier = 0f;
                        break;
                }

                
                var childEntities = input.AdventureFacade.MapEntities.GetChildEntities(_townOrSettlement.Id);

                // Each child that is a building adds 0.05, so a town with four buildings gains 0.2
                // on top of its base score.
                foreach (var childEntity in childEntities)
                {
                    if(!childEntity.HasComponent<IIsBuildingComponent>())
                        continue;

                    calculation.Score += 0.05f;
                }

                var currentBuildPlansForTeam = input.Buildings.Get(_team.Id).BuildPlans;

                var currentTurn = input.AdventureFacade.Teams.CurrentTurn;
                // With no entry in the team's build plans, the plan counts as chosen this turn,
                // which gives the lowest time factor below.
                var turnSelected = currentBuildPlansForTeam.TryGetValue(_townOrSettlement.Id, out var buildPlan) ? buildPlan.TurnSelected : currentTurn;
                
                // This scales every multiplier set above. At turn 10 with a plan chosen on
                // turn 4 the factor is 0.5 + 7/10 = 1.2; with no plan it is 0.5 + 1/10 = 0.6. Turn
                // 0 divides by zero.
                calculation.Multiplier *= 0.5f + ((currentTurn + 1 - turnSelected) / (float)currentTurn);
                
                return calculation;
            });

            // Entities in the build plan get only a flat bonus, 0.2 when important and 0.1
            // otherwise. They skip the four needs-based considerations.
            if (_partOfBuildPlan)
            {
                Consider("Part of build plan", _ =>
                {
                    var calculation = TakeCalculation();

                    calculation.Score = _important ? 0.2f : 0.1f;

                    return calculation;
                });
            }
            else
            {
                InitConsiderationsWhenNotPartOfBuildPlan();
            }
        }

        private void InitConsiderationsWhenNotPartOfBuildPlan()
        {
            Consider("Build site need", input =>
            {
                // Applies only when the entity being levelled is the town or settlement itself;
                // buildings inside it stay indifferent here.
                if (_mapEntity.Category != MapEntityCategory.Town && _mapEntity.Category != MapEntityCategory.Settlement)
                {
                    return UtilityCalculation.Indifferent;
                }
                
                var calculation = TakeCalculation();
                
                // Counts enabled build-site children. The ratio against two is 0 for none, 0.5 for
                // one and 1 for two; it is then inverted and clamped between AlmostNever and
                // Often.
                var buildSiteCount =
                    input.AdventureFacade.MapEntities.GetChildEntities(_mapEntity.Id).Count(c => c.IsEnabled && c.HasComponent<IIsBuildSiteComponent>());
                
                calculation.Score =
                    new AiUtilityScore(buildSiteCount / (float)AmpleAmountOfBuildSites)
                    .Invert()
                    .ClampBetween(AiUtilityScore.AlmostNever, AiUtilityScore.Often);

                return calculation;
            });

            Consider("Economy", input =>
            {
                if (!_mapEntity.TryGetAdventureMapEntity(out var mapEntity))
                    return UtilityCalculation.Indifferent;
                
                var economyInput = input.Economy.Get(_team);
                
                var calculation = TakeCalculation();
                
                var scoreToUse = new AiUtilityScore();
                // Generators score by the team's income need for their resource. Town, wall
                // garrison and tower levels use half the gold need. Any other building type keeps
                // a default-constructed score.
                switch (_convertTownTable.GetBuildingType(mapEntity))
                {
                    case ConvertTownBuildingType.SmallGoldGenerator1:
                        scoreToUse = economyInput.IncomeNeed[ResourceType.Gold];
                        break;
                    
                    case ConvertTownBuildingType.SmallWoodGenerator1:
                        scoreToUse = economyInput.IncomeNeed[ResourceType.Wood];
                        break;
                    
                    case ConvertTownBuildingType.SmallStoneGenerator1:
                        scoreToUse = economyInput.IncomeNeed[ResourceType.Stone];
                        break;
                    
                    case ConvertTownBuildingType.Town:
                    case ConvertTownBuildingType.TownWallGarrison:
                    case ConvertTownBuildingType.SmallTower1:
                        scoreToUse = economyInput.IncomeNeed[ResourceType.Gold] / 2;
                        break;
                }

                // A score under 0.1 makes the consideration indifferent instead of adding a weak
                // score.
                if (scoreToUse < IncomeNeedIgnoreLevel)
                {
                    calculation = UtilityCalculation.Indifferent;
                }
                else
                {
                    calculation.Score = scoreToUse;
                }
                
                return calculation;
            });
            
            Consider("Troop generation", input =>
            {
                if (!_mapEntity.TryGetAdventureMapEntity(out var mapEntity))
                    return UtilityCalculation.Indifferent;

                var calculation = TakeCalculation();
                
                switch (_convertTownTable.GetBuildingType(mapEntity))
                {
                    case ConvertTownBuildingType.SmallRecruitment1:
                    case ConvertTownBuildingType.SmallRecruitment2:
                    case ConvertTownBuildingType.MediumRecruitment1:
                    case ConvertTownBuildingType.MediumRecruitment2:
                    case ConvertTownBuildingType.MediumRecruitment3:
                    case ConvertTownBuildingType.LargeRecruitment1:
                        // For recruitment buildings the score comes from the whole town's troop
                        // production gold value divided by 5000. For example, 2500 gives 0.5
                        // before inversion and clamping.
                        var recruitableTroopsData = input.MapEntityRecruitableTroops.Get(_townOrSettlement);
                        calculation.Score = new AiUtilityScore(recruitableTroopsData.TownProductionGoldValue / AmpleTroopProductionValueInTown)
                            .Invert()
                            .ClampBetween(AiUtilityScore.AlmostNever, AiUtilityScore.Often);
                        break;
                    default:
                        calculation = UtilityCalculation.Indifferent;
                        break;
                }
                
                return calculation;
            });
            
            Consider("Tower upgrade", input =>
            {
                var buildingBudget = input.Economy.Get(_team).Budget.Get(Building);
                
                if (!_mapEntity.TryGetAdventureMapEntity(out var mapEntity))
                    return UtilityCalculation.Indifferent;

                if (_convertTownTable.GetBuildingType(mapEntity) != ConvertTownBuildingType.SmallTower1)
                {
                    return UtilityCalculation.Indifferent;
                }
                
                var levelComponent = _mapEntity.GetComponent<ILevelComponent>();
                
                // Looks up the definition of the level above the current one. The budget then
                // counts how many times it could pay that level's cost.
                var nextLevel = levelComponent.GetDefinition(levelComponent.Level + 1);

                var numberOfUpgradeCost = buildingBudget.CanAffordCostCount(nextLevel.Requirements.Cost);
                
                var calculation = TakeCalculation();
                
                // Maps the affordable count to a ratio: 1 gives 0, 2 gives 1/3, 4 gives 1, and 0
                // gives -1/3. The ratio is then scaled between Discard and Sometimes.
                calculation.Score = new AiUtilityScore((numberOfUpgradeCost - 1) / (float)(AmpleNumberOfTowerUpgradeCost - 1)).ScaleBetween(AiUtilityScore.Discard, AiUtilityScore.Sometimes);

                return calculation;
            });
        }

        /// <summary>
        /// Runs the level-up action at once and returns an already completed Async, so callers
        /// waiting on it continue immediately.
        /// </summary>
        public override Async Execute()
        {
            _levelUpBuildingAction.Execute();

            return Async.MakePrecompleted();
        }

        public override string Name => $"Levelup {_buildingName} ({_nextLevel})";
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override byte Icon => AiDebuggerIcon.levelupBuilding;
        /// <summary>
        /// Taken from the map entity's current owner, not from the team passed to Reinitialize.
        /// </summary>
        public override int TeamId => _adventureFacade.MapEntities.GetOwningTeamId(_mapEntity.Id);
        public override UnityEngine.Vector2Int? Position => _mapEntity.Position;
    }
}
