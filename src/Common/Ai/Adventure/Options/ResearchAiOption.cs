/*
 * Scores buying one research type at a town or settlement for an AI team, as a pooled utility
 * option. Reinitialize resolves the owning town or settlement: the entity itself, or its parent
 * entity otherwise. It stores the inputs and takes an AiBuyResearchAction from the pool, which
 * CanExecute and Execute defer to. One consideration favours towns, larger settlements and places
 * with more buildings. The second depends on _partOfBuildPlan as it stands when InitConsiderations
 * runs: a fixed build-plan score, or a relevance score from scope or a pooled
 * ResearchNeedCalculator.
 */
using System;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.UI;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using Fennelia.UtilityAI;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class ResearchAiOption : PoolableAdventureOption, IReinitializable<IMapEntity, ResearchTypes, ITeamState, bool, bool>, IAiOptionDebugDetails
    {
        #region private constants
        
        /// <summary>
        /// Score given to important build-plan research and to research with local scope.
        /// </summary>
        private const float BaseScoreIncrement = 0.2f;

#endregion
        
        #region private fields

        /// <summary>
        /// Constructor-supplied facade, used to find the parent entity of a non-town structure.
        /// </summary>
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IResearchLookup _researchLookup;

        private ResearchTypes _researchType;
        private ITeamState _team;
        private IMapEntity _mapEntity;
        /// <summary>
        /// Either the entity itself or its parent; the location consideration scores this rather
        /// than _mapEntity.
        /// </summary>
        private IMapEntity _townOrSettlement;
        private bool _partOfBuildPlan;
        private bool _important;
        
        #endregion
        
#region propertes
        private AiBuyResearchAction ResearchAction { get; set; }
        
        public override int InitialPoolCount => 16;
        public override bool CanExecute => ResearchAction.CanExecute;
#endregion        
        
        public ResearchAiOption(ICommonAdventureFacade adventureFacade, IResearchLookup researchLookup)
        {
            _adventureFacade = adventureFacade;
            _researchLookup = researchLookup;
        }
        
        public void Reinitialize(IMapEntity mapEntity, ResearchTypes researchType, ITeamState team,
            bool partOfBuildPlan, bool important = false)
        {
            _mapEntity = mapEntity;
            // A structure inside a town resolves to that town through GetParentEntity, while a
            // town or settlement maps to itself.
            _townOrSettlement = _mapEntity.Category is MapEntityCategory.Town or MapEntityCategory.Settlement
                ? _mapEntity
                : _adventureFacade.MapEntities.GetParentEntity(_mapEntity);
            _researchType = researchType;
            _team = team;
            
            _partOfBuildPlan = partOfBuildPlan;
            _important = important;
            
            ResearchAction = AiPool.Action.Take<AiBuyResearchAction>();
            ResearchAction.Reinitialize(_mapEntity, _researchType, _team);
        }

        protected override void InitConsiderations()
        {
            // The base score is Sometimes for towns and Rarely for settlements, and other
            // categories are logged with the multiplier set to 0.
            Consider("Prioritize towns and already started projects", input =>
            {
                var calc = TakeCalculation(40);
                switch (_townOrSettlement.Category)
                {
                    case MapEntityCategory.Town:
                        calc.Score = (float)AiUtilityScore.Sometimes;
                        break;
                    
                    case MapEntityCategory.Settlement:
                        calc.Score = (float)AiUtilityScore.Rarely;
                        var component = _townOrSettlement.GetComponent<ISettlementComponent>();
                        // Large settlements add 0.07 and small ones 0.02 to the multiplier; any
                        // other settlement type throws.
                        calc.Multiplier += component.Type switch
                        {
                            SettlementType.Large => 0.07f,
                            SettlementType.Small => 0.02f,
                            _ => throw new ArgumentOutOfRangeException(),
                        };
                        break;
                    
                    default:
                        UnityEngine.Debug.LogError($"{nameof(ResearchAiOption)} could not determine if map entity with Id:{_townOrSettlement.Id} ({_townOrSettlement.Category}) is a town or a settlement");
                        calc.Multiplier = 0;
                        break;
                }

                // Each child entity with a building component adds 0.05: a town with 4 buildings
                // scores Sometimes + 0.2.
                var structures = input.AdventureFacade.MapEntities.GetChildEntities(_townOrSettlement.Id);
                foreach (var structure in structures)
                {
                    if (structure.HasComponent<IIsBuildingComponent>())
                    {
                        calc.Score += 0.05f;
                    }
                }
                
                return calc;
            });
            
            if (_partOfBuildPlan)
            {
                Consider("Part of build plan", _ =>
                {
                    var calc = TakeCalculation(40);
                    // Important plan items score 0.2 and others 0.1.
                    calc.Score = _important ? BaseScoreIncrement : 0.1f;
                    return calc;
                });
            }
            else
            {
                Consider("Research relevance score", input =>
                {
                    var calc = TakeCalculation(40);

                    // Local-scope research gets the flat 0.2, and any other scope is scored by
                    // need for this team.
                    if (_researchLookup.GetDefinition(_researchType).Scope == ResearchScope.Local)
                    {
                        calc.Score = BaseScoreIncrement;
                    }
                    else
                    {
                        // The calculator is taken from the pool, then reinitialised and run before
                        // NeedScore is read.
                        var researchNeedCalc = input.Pool.Calculator.Take<ResearchNeedCalculator>();
                        researchNeedCalc.Reinitialize(_team, _researchType);
                        researchNeedCalc.Calculate();
                        calc.Score = (float) researchNeedCalc.NeedScore;
                    }

                    return calc;
                });
            }
        }

        public override Async Execute()
        {
            // The action runs synchronously, so the returned Async is already complete.
            ResearchAction.Execute();
            
            return Async.MakePrecompleted();
        }
        
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => $"Research {_researchType}";
        public override byte Icon => (byte) CommandPanelCategoryIcon.Research;
        public override int TeamId => _team.Id;
        /// <summary>
        /// Reports the original entity's position, not that of the resolved town or settlement.
        /// </summary>
        public override Vector2Int? Position => _mapEntity.Position;
    }
}
