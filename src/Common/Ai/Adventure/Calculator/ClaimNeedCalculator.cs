/*
 * Scores how much a commander's team wants to claim a map entity. Entities whose owning team is in
 * partnership with the commander's team are discarded, and their multiplier is set to 0. Otherwise
 * the score depends on the category: objectives always; resource generators by income type or
 * carried bacteria, with a floor of 0.2; towns and settlements high, with an extra boost while the
 * team owns fewer than two of them combined; anything else Often minus 0.15. The result goes
 * through AdventureAiScoreUtility.ClampScore, with the mark flag set for objectives, towns and
 * settlements.
 */
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using System;
using Zenject;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Unit;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class ClaimNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, IMapEntity>
    {
        //---------------------------
        // Inject
        //---------------------------
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IAiPool _aiPool;

        //---------------------------
        // Fields
        //---------------------------
        private ICommanderState _commander;
        private IMapEntity _mapEntity;

        //---------------------------
        // Properties
        //---------------------------
        public override int InitialPoolCount => 1;

        //---------------------------
        // Interface: IReinitializable
        //---------------------------
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
        {
            _commander = commander;
            _mapEntity = mapEntity;
        }

        //---------------------------
        // Abstract methods
        //---------------------------
        public override void Calculate()
        {
            // Ownership is resolved by team id, so partnership is checked between teams rather
            // than between commanders.
            int mapEntityOwnerTeamId = _adventureFacade.MapEntities.GetOwningTeamId(_mapEntity.Id);
            if (_adventureFacade.Teams.IsInPartnership(mapEntityOwnerTeamId, _commander.TeamId))
            {
                NeedScore = AiUtilityScore.Discard;
                // Only this branch writes NeedMultiplier; the other paths leave it unchanged.
                NeedMultiplier = 0f;
                return;
            }
            
            ITeamState team = _adventureFacade.Teams.Get(_commander.TeamId);
            bool markEntity = false;
            switch (_mapEntity.Category)
            {
                case MapEntityCategory.Objective:
                    NeedScore = AiUtilityScore.Always;
                    markEntity = true;
                    break;
                case MapEntityCategory.ResourceGenerator:
                    NeedScore =
                        Math.Max(GetResourceIncomeScore(team, _mapEntity), .2f);
                    break;
                case MapEntityCategory.Town:
                case MapEntityCategory.Settlement:
                    // Towns and settlements are counted together. A team owning one town and no
                    // settlements has a total of 1, which is below 2, so it scores 0.97. With two
                    // or more, a town scores 0.95 and a settlement 0.93.
                    if (_adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.Town).Count() +
                        _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.Settlement).Count() < 2)
                    {
                        NeedScore = 0.97f;
                    }
                    else
                    {
                        NeedScore =  (_mapEntity.Category == MapEntityCategory.Town ? 0.95f : 0.93f);
                    }
                    markEntity = true;
                    break;
                default:
                    NeedScore = AiUtilityScore.Often - 0.15f;
                    break;
            }

            // markEntity is passed through, so ClampScore can treat objectives, towns and
            // settlements differently from the other categories.
            NeedScore = AdventureAiScoreUtility.ClampScore(NeedScore, markEntity);
        }

        /// <summary>
        /// Returns the highest score among the resources the entity currently produces: gold and
        /// the three exotic resources score 0.91, wood and stone 0.85. An unknown resource type
        /// throws. Bacteria are scored only when the entity has no income component, and the result
        /// starts at Discard if neither applies.
        /// </summary>
        private AiUtilityScore GetResourceIncomeScore(ITeamState team, IMapEntity mapEntity)
        {
            AiUtilityScore retVal = AiUtilityScore.Discard;
            if (mapEntity.TryGetComponent<IIncomeGeneratorComponent>(out var incomeGeneratorComponent))
            {
                foreach (var res in incomeGeneratorComponent.GetCurrentIncome().Resources)
                {
                    switch (res.Type)
                    {
                        case ResourceType.Gold:
                            retVal = Math.Max(retVal, .91f);
                            break;
                        case ResourceType.Wood:
                            retVal = Math.Max(retVal, .85f);
                            break;
                        case ResourceType.Stone:
                            retVal = Math.Max(retVal, .85f);
                            break;
                        case ResourceType.AncientAmber:
                        case ResourceType.Glimmerweave:
                        case ResourceType.CelestialOre:
                            retVal = Math.Max(retVal, .91f);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else if (mapEntity.Bacterias.Count > 0)
            {
                // One pooled BacteriaNeedCalculator is reinitialized for each bacteria with this
                // calculator's commander, and the best score is kept.
                BacteriaNeedCalculator bacteriaNeedCalculator = _aiPool.Calculator.Take<BacteriaNeedCalculator>();
                
                foreach (var bacteria in mapEntity.Bacterias)
                {
                    bacteriaNeedCalculator.Reinitialize(_commander, bacteria.BacteriaType);
                    bacteriaNeedCalculator.Calculate();

                    if (bacteriaNeedCalculator.NeedScore > retVal)
                    {
                        retVal = bacteriaNeedCalculator.NeedScore;
                    }
                }
            }

            return retVal;
        }
    }
}
