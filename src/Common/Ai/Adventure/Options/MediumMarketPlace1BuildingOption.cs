/*
 * Scores the AI option to build a MediumMarketPlace1 in one town or settlement, adding
 * considerations to those of AbstractBuildingOption on top of a 0.15 base score. Two
 * considerations can return ThrowAway: one once the team owns enough buildings of this blueprint,
 * and one that keeps the marketplace off a lone medium build site early in the game. The rest
 * return scored calculations for level-4 towns without a marketplace, small-settlement build
 * plans, resources held above their keep amounts, negative exotic income, and blackboard needs for
 * exotic or basic resources. The lambdas read inherited state such as _team, _townOrSettlement,
 * _buildPlan and the team and town building contexts.
 */
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class MediumMarketPlace1BuildingOption : AbstractBuildingOption
    {
        /// <summary>
        /// The counting loop below returns ThrowAway as soon as its count reaches this value, so a
        /// team that already owns 5 buildings of this blueprint gets ThrowAway.
        /// </summary>
        private const int MaxGlobalMarketplaces = 5;
        /// <summary>
        /// At 1, any owned marketplace whose parent is this town or settlement is enough for
        /// ThrowAway.
        /// </summary>
        private const int MaxLocalMarketplaces = 1;
        public MediumMarketPlace1BuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            Common.Adventure.IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.MediumMarketPlace1;

        protected override void AdditionalConsiderations()
        {
            SetBaseScore(0.15f);
            Consider("Too many marketplaces", input =>
            {
                var countGlobal = 0;
                var countLocal = 0;
                var ownedMarketplaces =
                    input.AdventureFacade.MapEntities.GetAllOwnedEntitiesOfType(_team.Id, _buildingBlueprintId);
                
                // The global count is checked before the parent lookup, so the fifth owned
                // marketplace returns ThrowAway even when none of them belong to this town.
                foreach (var marketPlace in ownedMarketplaces)
                {
                    countGlobal++;
                    if (countGlobal >= MaxGlobalMarketplaces)
                        return UtilityCalculation.ThrowAway;
                        
                    var parentEntity = _adventureFacade.MapEntities.GetParentEntity(marketPlace);
                    if (parentEntity == _townOrSettlement)
                    {
                        countLocal++;
                        if (countLocal >= MaxLocalMarketplaces)
                            return UtilityCalculation.ThrowAway;
                    }
                }

                return UtilityCalculation.Indifferent;
            });
            
            // Each early return is Indifferent, so ThrowAway only comes when all four tests fail.
            // For example, a team with 1 town and 1 large settlement (2 in total), no medium
            // buildings here and a single medium build site gets ThrowAway.
            Consider("Not on first build site", _ =>
            {
                if (_buildPlan is BuildPlan.MainSmallSettlement 
                    or BuildPlan.SmallSettlement 
                    or BuildPlan.AuxiliarySmallSettlement)
                    return UtilityCalculation.Indifferent;
                
                if (_teamBuildingContext.Towns.Count + _teamBuildingContext.LargeSettlements.Count >= 3)
                    return UtilityCalculation.Indifferent;
            
                if (_townBuildingContext.MediumBuildings.Count >= 1)
                    return UtilityCalculation.Indifferent;
            
                if (_townBuildingContext.MediumBuildSites.Count > 1)
                    return UtilityCalculation.Indifferent;
            
                return UtilityCalculation.ThrowAway;
            });
            // Adds 0.25 only for a Town of level 4 or more whose medium buildings do not yet
            // include a MediumMarketPlace1. Settlements and lower-level towns stay Indifferent.
            Consider("First marketplace in town", input =>
            {
                if (_townOrSettlement.Category != Common.Entities.MapEntityCategory.Town)
                    return UtilityCalculation.Indifferent;
                if (GetTownOrSettlementLevel() < 4)
                    return UtilityCalculation.Indifferent;
                
                foreach (var mediumBuilding in _townBuildingContext.MediumBuildings)
                {
                    // Medium buildings with no adventure map entity are skipped and never count as
                    // an existing marketplace.
                    if (mediumBuilding.TryGetAdventureMapEntity(out var aMapEntity)
                        && _convertTownTable.GetBuildingType(aMapEntity)
                        == Common.Adventure.ConvertTownBuildingType.MediumMarketPlace1)
                    {
                        return UtilityCalculation.Indifferent;
                    }
                }
                
                var calc = TakeCalculation(40);
                calc.Score = 0.25f;
                return calc;
            });
            // Applies to Settlement entities under the SmallSettlement or AuxiliarySmallSettlement
            // plan. Together with the next consideration, an auxiliary settlement receives this
            // 0.1 twice.
            Consider("Bonus for small settlement", _ =>
            {
                if (_townOrSettlement.Category != Common.Entities.MapEntityCategory.Settlement)
                    return UtilityCalculation.Indifferent;
                
                if (_buildPlan != BuildPlan.SmallSettlement 
                    && _buildPlan != BuildPlan.AuxiliarySmallSettlement)
                {
                    return UtilityCalculation.Indifferent;
                }
                
                var calc = TakeCalculation(40);
                calc.Score = 0.1f;
                return calc;
            });
            Consider("Bonus for auxiliary small settlement", _ =>
            {
                if (_townOrSettlement.Category != Common.Entities.MapEntityCategory.Settlement)
                    return UtilityCalculation.Indifferent;
                
                if (_buildPlan != BuildPlan.AuxiliarySmallSettlement)
                    return UtilityCalculation.Indifferent;
                
                var calc = TakeCalculation(40);
                calc.Score = 0.1f;
                return calc;
            });
            // For each of five resources, the amount to sell is the team's stock minus that
            // resource's KeepAmount. Only positive amounts count, and each one adds 0.1 × (1 +
            // toSell / KeepAmount). For example, wood held at twice its keep amount gives toSell
            // equal to the keep amount, which adds 0.1 × 2 = 0.2.
            Consider("Have resources to sell", _ =>
            {
                var woodToSell = _team.Resources.GetResource(Common.Economy.ResourceType.Wood).Amount
                    - Common.Economy.ResourceType.Wood.KeepAmount();
                var stoneToSell = _team.Resources.GetResource(Common.Economy.ResourceType.Stone).Amount
                    - Common.Economy.ResourceType.Stone.KeepAmount();
                var ambertoSell = _team.Resources.GetResource(Common.Economy.ResourceType.AncientAmber).Amount
                    - Common.Economy.ResourceType.AncientAmber.KeepAmount();
                var glimmerWeaveToSell = _team.Resources.GetResource(Common.Economy.ResourceType.Glimmerweave).Amount
                    - Common.Economy.ResourceType.Glimmerweave.KeepAmount();
                var celestialOreToSell = _team.Resources.GetResource(Common.Economy.ResourceType.CelestialOre).Amount
                    - Common.Economy.ResourceType.CelestialOre.KeepAmount();

                var score = 0f;
                if (woodToSell > 0)
                {
                    score += 0.1f * (1 + woodToSell / Common.Economy.ResourceType.Wood.KeepAmount());
                }
                if (stoneToSell > 0)
                {
                    score += 0.1f * (1 + stoneToSell / Common.Economy.ResourceType.Stone.KeepAmount());
                }
                if (ambertoSell > 0)
                {
                    score += 0.1f * (1 + ambertoSell / Common.Economy.ResourceType.AncientAmber.KeepAmount());
                }
                if (glimmerWeaveToSell > 0)
                {
                    score += 0.1f * (1 + glimmerWeaveToSell / Common.Economy.ResourceType.Glimmerweave.KeepAmount());
                }
                if (celestialOreToSell > 0)
                {
                    score += 0.1f * (1 + celestialOreToSell / Common.Economy.ResourceType.CelestialOre.KeepAmount());
                }

                // Score is still 0 only when no resource is held above its keep amount.
                if (score == 0)
                    return UtilityCalculation.Indifferent;

                var calc = TakeCalculation(40);
                calc.Score = score;
                return calc;
            });
            // Sums only the negative per-turn surpluses of amber, glimmerweave and celestial ore,
            // so a positive surplus in one cannot hide a deficit in another. Any deficit gives a
            // flat 0.2, however large it is.
            Consider("Exotic resource deficiency", input =>
            {
                var teamPredicaments = input.Predicaments.Get(_team.Id);
                var resourceSurplus = 0;
                
                var amberSurplus = teamPredicaments.TurnResourceSurplus[Common.Economy.ResourceType.AncientAmber];
                resourceSurplus += amberSurplus < 0 ? amberSurplus : 0;
                
                var glimmerWeaveSurplus = teamPredicaments.TurnResourceSurplus[Common.Economy.ResourceType.Glimmerweave];
                resourceSurplus += glimmerWeaveSurplus < 0 ? glimmerWeaveSurplus : 0;
                
                var celestialOreSurplus = teamPredicaments.TurnResourceSurplus[Common.Economy.ResourceType.CelestialOre];
                resourceSurplus += celestialOreSurplus < 0 ? celestialOreSurplus : 0;
                
                if (resourceSurplus >= 0)
                    return UtilityCalculation.Indifferent;
                
                var calc = TakeCalculation(40);
                calc.Score = 0.2f;
                return calc;
            });
            Consider("Need exotic resource", _ =>
            {
                // Reads the first BuildingBlackboardObject for this team and adds up its recorded
                // needs for the three exotic resources.
                var buildingData = Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);
                var neededExoticResources = buildingData.GetNeed(Common.Economy.ResourceType.AncientAmber);
                neededExoticResources += buildingData.GetNeed(Common.Economy.ResourceType.Glimmerweave);
                neededExoticResources += buildingData.GetNeed(Common.Economy.ResourceType.CelestialOre);
                
                if (neededExoticResources <= 0)
                    return UtilityCalculation.Indifferent;
                
                // The score grows in steps with the total need: 0.1, plus 0.1 at 10 or more, plus
                // 0.1 at 20 or more. A need of 15 scores 0.2, and a need of 25 scores 0.3.
                var calc = TakeCalculation(40);
                calc.Score = 0.1f;
                if (neededExoticResources >= 10)
                    calc.Score += 0.1f;
                if (neededExoticResources >= 20)
                    calc.Score += 0.1f;
                return calc;
            });
            // Adds 0.2 only when the blackboard need for stone or wood is at least 7 and the team
            // owns no building of this blueprint anywhere.
            Consider("Need basic resource", input =>
            {
                var buildingData = Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);
                var neededStone = buildingData.GetNeed(Common.Economy.ResourceType.Stone);
                var neededWood = buildingData.GetNeed(Common.Economy.ResourceType.Wood);
                
                if (neededStone < 7 && neededWood < 7)
                    return UtilityCalculation.Indifferent;

                var ownedMarketplaces =
                    input.AdventureFacade.MapEntities.GetAllOwnedEntitiesOfType(_team.Id, _buildingBlueprintId);
                if(ownedMarketplaces.Any())
                    return UtilityCalculation.Indifferent;
                
                var calc = TakeCalculation(40);
                calc.Score = 0.2f;
                return calc;
            });
        }

        protected override bool CanSaveFor => true;
    }
}
