/*
 * Sells an existing building and buys a different blueprint on the same build site, as one pooled
 * AI option. Reinitialize resolves both display names, finds the one build site that shares the
 * sold building's position, and takes a sell action and a build action from the pool. The only
 * consideration keeps the option just for build-plan entries, with a flat score. CanExecute
 * re-reads live state each time: the site size must fit the new building, the sale must be allowed
 * and the building budget must cover the cost. Execute issues the sale and then the build.
 */
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Ai.Debug;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class SellAndPurchaseBuildingAiOption : PoolableAdventureOption,
        IReinitializable<ITeamState,
            IMapEntity, ushort, bool, bool>, IAiOptionDebugDetails
    {
        private readonly ICommonAdventureFacade _adventureFacade;
        private IMapEntity _buildingToSell;
        private ushort _buildingToPurchaseBlueprintId;
        private IMapEntity _buildSite;
        protected AiSellBuildingAction SellBuildingAction;
        protected AiBuildOnBuildSiteAction BuildAction;
        private ITeamState _team;
        private string _buildingToSellName;
        private string _buildingToPurchaseName;
        private bool _partOfBuildPlan;
        private bool _important;

        public SellAndPurchaseBuildingAiOption(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }

        public override int InitialPoolCount => 16;

        public void Reinitialize(ITeamState team, IMapEntity buildingToSell, ushort buildingToPurchaseBlueprintId,
            bool partOfBuildPlan, bool important = false)
        {
            _team = team;
            _buildingToSell = buildingToSell;
            _buildingToSellName = _adventureFacade.MapEntities.GetDetailsFromId(buildingToSell.Id).Description.NameKey.Split('/').Last();
            _buildingToPurchaseBlueprintId = buildingToPurchaseBlueprintId;
            // The purchase name is looked up through the sold building's id combined with the new
            // blueprint, and it keeps only the last '/'-separated segment.
            _buildingToPurchaseName = _adventureFacade.MapEntities.GetDetailsFromBlueprint(buildingToSell.Id, buildingToPurchaseBlueprintId).Description.NameKey.Split('/').Last();
            // Single throws unless exactly one build site sits at the sold building's current
            // position.
            _buildSite = _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.BuildSite)
                                         .Where(x => x.Position == _adventureFacade.MapEntities.Get(_buildingToSell.Id).Position)
                                         .Select(x => x)
                                         .Single();
            _partOfBuildPlan = partOfBuildPlan;
            _important = important;

            SellBuildingAction = AiPool.Action.Take<AiSellBuildingAction>();
            SellBuildingAction.Reinitialize(_buildingToSell);

            BuildAction = AiPool.Action.Take<AiBuildOnBuildSiteAction>();
            BuildAction.Reinitialize(_team, _buildSite, _buildingToPurchaseBlueprintId);
        }

        protected override void InitConsiderations()
        {
            // Any option outside a build plan is discarded, and plan entries score 0.2 when
            // important and 0.1 otherwise.
            Consider("Part of build plan", _ => {
                if (!_partOfBuildPlan)
                {
                    return UtilityCalculation.ThrowAway;
                }
                var rtn = TakeCalculation();
                rtn.Score =_important ? 0.2f : 0.1f;
                return rtn;
            });
        }

        public override bool CanExecute
        {
            get
            {
                // The site and blueprint are fetched again on every call, so the check reflects
                // the current game state rather than the values from Reinitialize.
                var buildSite = _adventureFacade.MapEntities
                   .Get(_buildSite.Id).GetComponent<IIsBuildSiteComponent>();
                var purchaseBuilding = _adventureFacade.MapEntities.GetBlueprint(_buildingToPurchaseBlueprintId)
                   .GetComponentBlueprint<IsBuildingComponent>();
                var purchaseBuildingData = (IsBuildingComponentStaticData)purchaseBuilding.CreateStaticData();
                return buildSite.Size.CanBuildOnSite(purchaseBuilding.Size) &&
                       _adventureFacade.Commands.CanSellBuilding(_buildingToSell.Id) && 
                       _team.Ai.Budget.Get(AiBudget.BudgetArea.Building).CanAffordCost(purchaseBuildingData.Requirements.Cost);
            }
        }

        public override Async Execute()
        {
            // The sale request is issued before the build request on the same site.
            SellBuildingAction.Execute();
            BuildAction.Execute();
            return Async.MakePrecompleted();
        }

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name =>
            "Sell " + _buildingToSellName + " and purchase " + _buildingToPurchaseName + " instead";

        public override byte Icon => (byte)UiTexture.MapEntityIconArchitectureAntPile;

        /// <summary>
        /// The team is read from the sold building's current owner, not from the team passed to
        /// Reinitialize.
        /// </summary>
        public override int TeamId => _adventureFacade.MapEntities.GetOwningTeamId(_buildingToSell.Id);
        public override Vector2Int? Position => _adventureFacade.MapEntities.Get(_buildSite.Id).Position;
    }
}
