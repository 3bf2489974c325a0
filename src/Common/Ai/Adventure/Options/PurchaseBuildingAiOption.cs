/*
 * Scores whether a team should buy a given building on a build site and, if chosen, runs a pooled
 * build action for it. Reinitialize records the team, site and blueprint, looks up the town or
 * settlement that owns the site, and takes a build action whose CanExecute the option reuses.
 * InitConsiderations always registers a town-or-settlement weighting and a preference multiplier.
 * When the building is in a build plan it adds a flat plan score; otherwise it adds a team limit
 * check, economy need, troop generation need and flat scores for research and tower buildings. The
 * plan branch is decided when InitConsiderations runs, from the _partOfBuildPlan value at that
 * moment.
 */
using System;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Entities.Adventure.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Ai.Debug;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class PurchaseBuildingAiOption : PoolableAdventureOption,
                                            IReinitializable<ITeamState, IMapEntity, ushort, bool, bool>,
                                            IAiOptionDebugDetails
    {
        /// <summary>
        /// The gold value of troop production treated as ample for one town, used as the divisor in
        /// the troop generation score.
        /// </summary>
        private const float AmpleTroopProductionValueInTown = 5000;

        /// <summary>
        /// Team-wide ample production, 10000.
        /// </summary>
        private const float AmpleTroopProductionValueForTeam = AmpleTroopProductionValueInTown * 2;

        /// <summary>
        /// Works out to 5000 * 3000 / 5000 = 3000, the team production at which a special building
        /// reaches its top score before clamping.
        /// </summary>
        private const float TroopProductionValueForMaxRallyPointNeed = AmpleTroopProductionValueInTown * 3000f / 5000f;

        /// <summary>
        /// Income needs below 0.1 are treated as no need, and the economy consideration then
        /// returns Indifferent.
        /// </summary>
        private const float IncomeNeedIgnoreLevel = 0.1f;

        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IConvertTownTable _convertTownTable;
        private ITeamState _team;
        private IMapEntity _buildSite;
        private IMapEntity _townOrSettlement;
        private ushort _buildingBlueprintId;
        private string _buildingName;
        private bool _partOfBuildPlan;
        private bool _important;

        protected AiBuildOnBuildSiteAction BuildAction { get; private set; }
        public override bool CanExecute => BuildAction.CanExecute;
        public override int InitialPoolCount => 32;

        public PurchaseBuildingAiOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
        {
            _adventureFacade = adventureFacade;
            _convertTownTable = convertTownTable;
        }

        public void Reinitialize(
            ITeamState teamState,
            IMapEntity buildSite,
            ushort buildingBlueprintId,
            bool partOfBuildPlan,
            bool important = false)
        {
            _team = teamState;
            _buildSite = buildSite;
            _buildingBlueprintId = buildingBlueprintId;
            _partOfBuildPlan = partOfBuildPlan;
            _important = important;

            // The considerations assume this parent entity is a town or a settlement and read its
            // category, children and blueprint.
            _townOrSettlement = _adventureFacade.MapEntities.GetParentEntity(_buildSite);
            // Keeps only the last '/'-separated segment of the blueprint's name key, for use in
            // Name.
            _buildingName = _adventureFacade.MapEntities.GetBlueprint(buildingBlueprintId).NameKey.Split('/').Last();

            BuildAction = AiPool.Action.Take<AiBuildOnBuildSiteAction>();
            BuildAction.Reinitialize(_team, _buildSite, buildingBlueprintId);
        }

        protected override void InitConsiderations()
        {
            Consider("Prioritize towns and already started projects", input =>
            {
                var rtn = TakeCalculation();
                // A town scores Sometimes, and a settlement scores Rarely with a small multiplier
                // bonus. Any other category logs an error and sets the multiplier to 0, and the
                // turn factor below cannot raise it from there.
                switch (_townOrSettlement.Category)
                {
                    case MapEntityCategory.Town:
                        rtn.Score = (float)AiUtilityScore.Sometimes;
                        break;
                    case MapEntityCategory.Settlement:
                        rtn.Score = (float)AiUtilityScore.Rarely;
                        var settlementComponent = _townOrSettlement.GetComponent<ISettlementComponent>();
                        // A small settlement adds 0.02 to the multiplier and a large one adds
                        // 0.07; any other settlement type throws.
                        rtn.Multiplier += settlementComponent.Type switch
                        {
                            SettlementType.Small => 0.02f,
                            SettlementType.Large => 0.07f,
                            _ => throw new ArgumentOutOfRangeException()
                        };
                        break;
                    default:
                        UnityEngine.Debug.LogError($"{nameof(PurchaseBuildingAiOption)} could not determine if map entity with Id:{_townOrSettlement.Id} ({_townOrSettlement.Category}) is a town or a settlement");
                        rtn.Multiplier = 0;
                        break;
                }

                // Adds 0.05 for each existing building in the town or settlement, so three
                // buildings add 0.15 and favour places already being developed.
                foreach (var building in input.AdventureFacade.MapEntities.GetChildEntities(_townOrSettlement.Id))
                {
                    if (building.HasComponent<IIsBuildingComponent>())
                    {
                        rtn.Score += 0.05f;
                    }
                }

                //add multiplier for if this building has been in the plan for a while max is 1, normalized to 0 - team turn count, so if turn count is 20, and turn selected is 10 it should return 0.5
                var buildingPlans = input.Buildings.Get(_team.Id).BuildPlans;
                var currentTurn = input.AdventureFacade.Teams.CurrentTurn;
                var turnWeCameUpWithBuildPlan = buildingPlans.TryGetValue(_townOrSettlement.Id, out var buildPlan) ? buildPlan.TurnSelected : currentTurn;
                // For example, with current turn 20 and a plan selected on turn 10, the factor is
                // 0.5 + 11/20 = 1.05. With no plan, the selected turn is the current turn, so the
                // factor is 0.5 + 1/20 = 0.55.
                rtn.Multiplier *= 0.5f + (((currentTurn + 1) - turnWeCameUpWithBuildPlan) / (float)currentTurn);

                return rtn;
            });

            // Plan buildings get a flat 0.2 when important and 0.1 otherwise. The limit, economy,
            // troop and flat-score considerations are only registered when the building is not in
            // a plan.
            if (_partOfBuildPlan)
            {
                Consider("Part of build plan", _ =>
                {
                    var rtn = TakeCalculation();
                    rtn.Score = _important ? 0.2f : 0.1f;
                    return rtn;
                });
            }
            else
            {
                InitConsiderationsWhenNotPartOfBuildPlan();
            }

            Consider("Preferences", input => {
                // Takes the highest preference weight among the team's entries for this blueprint,
                // or 1 when there are none, and uses it as the multiplier.
                var preference = input.Preference.Get(_team).MapEntities
                    .Where(m => (int)m.Item1 == _buildingBlueprintId)
                    .Select(m => m.Item2)
                    .DefaultIfEmpty(1)
                    .Max();

                var rtn = TakeCalculation();
                rtn.Multiplier = preference;

                return rtn;
            });
        }

        private void InitConsiderationsWhenNotPartOfBuildPlan()
        {        
            // Discards the option when the blueprint has an AiInformationComponent and the team
            // already owns at least maxNationCount of that blueprint. A blueprint without that
            // component is never limited here.
            Consider("Consider team wide limit on amount of buildings of this type", input =>
            {
                return input.AdventureFacade.MapEntities.GetBlueprint(_buildingBlueprintId)
                                            .TryGetComponentBlueprint(out AiInformationComponent component) &&
                            input.AdventureFacade.MapEntities.GetAllOwnedEntitiesOfType(_team.Id, _buildingBlueprintId)
                                .Count() >= component.maxNationCount
                    ? UtilityCalculation.ThrowAway 
                    : UtilityCalculation.Indifferent;
            });
            
            Consider("Economy", input => {
                var income = input.Economy.Get(_team);

                var rtn = TakeCalculation();

                var buildingIncomeNeed = new AiUtilityScore(0f);
                // Only the small gold, wood and stone generator types map to an income need. Other
                // types keep a need of 0, which falls under the ignore level and returns
                // Indifferent.
                switch (_convertTownTable.GetBuildingType((AdventureMapEntities)_buildingBlueprintId))
                {
                    case ConvertTownBuildingType.SmallGoldGenerator1:
                        buildingIncomeNeed = income.IncomeNeed[Common.Economy.ResourceType.Gold];
                        break;
                    case ConvertTownBuildingType.SmallWoodGenerator1:
                        buildingIncomeNeed = income.IncomeNeed[Common.Economy.ResourceType.Wood];
                        break;
                    case ConvertTownBuildingType.SmallStoneGenerator1:
                        buildingIncomeNeed = income.IncomeNeed[Common.Economy.ResourceType.Stone];
                        break;
                }

                // For example, a gold need of 0.4 becomes a score of 0.4, while a need of 0.05 is
                // ignored.
                if (buildingIncomeNeed < IncomeNeedIgnoreLevel)
                {
                    rtn = UtilityCalculation.Indifferent;
                }
                else
                {
                    rtn.Score = (float)buildingIncomeNeed;
                }

                return rtn;
            });

            Consider("Troop generation", input =>
            {
                var rtn = TakeCalculation();
                var candidateBuildingType = _convertTownTable.GetBuildingType((AdventureMapEntities)_buildingBlueprintId);
                var townBuildingType = _convertTownTable.GetBuildingType((AdventureMapEntities)_townOrSettlement.BlueprintId);
                // Production values for the owning town or settlement, holding both its own value
                // and the team-wide value.
                var productionValue = input.MapEntityRecruitableTroops.Get(_townOrSettlement);
                switch (candidateBuildingType)
                {
                    case ConvertTownBuildingType.SmallRecruitment1:
                    case ConvertTownBuildingType.SmallRecruitment2:
                    case ConvertTownBuildingType.MediumRecruitment1:
                    case ConvertTownBuildingType.MediumRecruitment2:
                    case ConvertTownBuildingType.MediumRecruitment3:
                    case ConvertTownBuildingType.LargeRecruitment1:
                        // At a small settlement, recruitment buildings are judged on team
                        // production against 10000; elsewhere they are judged on the town's
                        // production against 5000. For example, town production of 1000 gives a
                        // ratio of 0.2 before Invert and clamping to the range Rarely to
                        // VeryOften.
                        if (townBuildingType == ConvertTownBuildingType.SmallSettlement)
                        {
                            rtn.Score = (float)new AiUtilityScore(productionValue.TeamProductionGoldValue / AmpleTroopProductionValueForTeam).Invert()
                                               .ClampBetween(AiUtilityScore.Rarely, AiUtilityScore.VeryOften);
                        }
                        else
                        {
                            rtn.Score = (float)new AiUtilityScore(productionValue.TownProductionGoldValue / AmpleTroopProductionValueInTown).Invert()
                                               .ClampBetween(AiUtilityScore.Rarely, AiUtilityScore.VeryOften);
                        }

                        break;
                    case ConvertTownBuildingType.SmallSpecialBuilding1:
                        // At a small settlement, the special building's score rises with team
                        // production over 3000; for example, 1500 gives 0.5 before clamping to the
                        // range Rarely to Sometimes. In a town it is Indifferent.
                        if (townBuildingType == ConvertTownBuildingType.SmallSettlement)
                        {
                            rtn.Score = (float)new AiUtilityScore(productionValue.TeamProductionGoldValue / TroopProductionValueForMaxRallyPointNeed)
                                               .ClampBetween(AiUtilityScore.Rarely, AiUtilityScore.Sometimes);
                        }
                        else
                        {
                            rtn = UtilityCalculation.Indifferent;
                        }

                        break;
                    default:
                        rtn = UtilityCalculation.Indifferent;
                        break;
                }

                return rtn;
            });

            Consider("Flat base scores for research buildings and towers", _ =>
            {
                var rtn = TakeCalculation();
                var candidateBuildingType = _convertTownTable.GetBuildingType((AdventureMapEntities)_buildingBlueprintId);
                // The tower and the two research building types get a flat Rarely score, and every
                // other type is Indifferent.
                switch (candidateBuildingType)
                {
                    case ConvertTownBuildingType.SmallTower1:
                    case ConvertTownBuildingType.LargeResearch1:
                    case ConvertTownBuildingType.LargeResearch2:
                        rtn.Score = (float)AiUtilityScore.Rarely;
                        break;
                    default:
                        rtn = UtilityCalculation.Indifferent;
                        break;
                }

                return rtn;
            });
        }

        public override Async Execute()
        {
            // The build runs synchronously, so the returned Async is already complete.
            BuildAction.Execute();
            return Async.MakePrecompleted();
        }

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override string Name => "Build " + _buildingName;
        public override byte Icon => (byte)UiTexture.MapEntityIconArchitectureAntPile;
        public override int TeamId => _team.Id;
        public override Vector2Int? Position => _buildSite.Position;
    }
}
