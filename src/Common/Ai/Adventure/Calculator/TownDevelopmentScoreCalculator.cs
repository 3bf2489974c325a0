/*
 * Scores how developed a town or settlement is, as a clamped utility need. Reinitialize binds the
 * entity and Calculate scores it. The score is a level term plus a term for each enabled building
 * among the entity's children and for that building's level. Reset clears the binding so the
 * pooled instance can be reused.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class TownDevelopmentScoreCalculator : AbstractPoolableAdventureCalculator,
        IReinitializable<IMapEntity>
    {
        [Inject]
        private AdventureDecisionInput _decisionInput;
        private IMapEntity _mapEntity;
        
        public override int InitialPoolCount => 6;
        
        public void Reinitialize(IMapEntity townOrSettlement)
        {
            // A wrong category only logs a warning; the entity is still bound and scored.
            if (!townOrSettlement.Category.IsTownOrSettlement())
            {
                UnityEngine.Debug.LogWarning("Trying to calculate development score for an entity that's not a town or a settlement");
            }
            
            _mapEntity = townOrSettlement;
        }
        
        public override void Calculate()
        {
            NeedScore = AiUtilityScore.Clamped(BuildingSizeScore);
        }
        
        private float BuildingSizeScore
        {
            get
            {
                // Example: a level 4 town starts at 0.2. One enabled Medium building at level 2
                // adds 0.03 plus 0.04, giving 0.27 before clamping.
                var score = _mapEntity.GetLevel() / 20f;
                var childMapEntities = _decisionInput.AdventureFacade.MapEntities.GetChildEntities(_mapEntity.Id);
                foreach (IMapEntity childMapEntity in childMapEntities)
                {
                    // Disabled children and children without a building component add nothing.
                    // Sizes not named in the switch add 0.01.
                    if (childMapEntity.IsEnabled && childMapEntity.TryGetComponent(out IIsBuildingComponent building))
                    {
                        score += building.Size switch
                        {
                            BuildSiteSize.Small  => 0.02f,
                            BuildSiteSize.Medium => 0.03f,
                            BuildSiteSize.Large  => 0.05f,
                            _                    => 0.01f
                        };
                        
                        if (childMapEntity.TryGetComponent(out ILevelComponent level))
                        {
                            score += (level.Level * .02f);
                        }
                    }
                }
                return score;
            }
        }
        
        public override void Reset()
        {
            base.Reset();
            _mapEntity = null;
        }
    }
}
