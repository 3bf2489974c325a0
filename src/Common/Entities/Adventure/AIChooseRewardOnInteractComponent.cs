/*
 * Lets the AI pick a reward: every reward the interacting commander would be offered is scored
 * with a pooled MapEntityRewardCalculator. If the best score is positive, one
 * CommanderInteractAction carrying that reward's index is returned; otherwise no action is
 * returned. The result never includes a penalty choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AIChooseRewardOnInteractComponent : CommonChooseRewardOnInteractComponent,
        IAIMapEntityComponent
    {
        

        [Inject]
        private IAiPool _aiPool;

        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            
            var rewardData = GetRuntimeRewardData(commander);
            var mapEntity = AdventureFacade.MapEntities.Get(Entity.Id);
            
            // Starting at Discard lets any reward that scores above it become the pick; because
            // the comparison is strict, ties keep the earlier index.
            var maxScore = AiUtilityScore.Discard;

            var chosenIndex = 0;

            for (int i = 0; i < rewardData.Count; ++i)
            {
                var reward = rewardData[i];
                var calculator = _aiPool.Calculator.Take<MapEntityRewardCalculator>();
                
                calculator.Reinitialize(commander, reward);
                calculator.Calculate();
                
                var score = calculator.NeedScore;

                if (score > maxScore)
                {
                    chosenIndex = i;
                    maxScore = score;
                }
            }            
            
            // The best reward is acted on only if its score is above zero, not merely the highest.
            if (maxScore > (AiUtilityScore)0f)
            {
                var action = _aiPool.Action.Take<CommanderInteractAction>();
                // If the pool yields no action, the method falls through and returns an empty
                // sequence.
                if (action != null)
                {
                    action.Reinitialize(
                        commander,
                        mapEntity,
                        new ChooseRewardOnInteractResult {ChosenRewards = new List<int> {chosenIndex}.ToArray()},
                        CommonComponentType);

                    return new List<IAiAction> {action};
                }
            }
            return Enumerable.Empty<IAiAction>();
        }
    }
    
    
}
