/*
 * Abstract base for a map entity that hands out a reward when visited. It passes the interaction
 * check, the active check and the visited state to the InteractionRestriction stored in the
 * overridable data. It exposes the reward, its cost and the interaction effect from that same
 * data. A commander's reward data is resolved with a seed built from the commander's id, team and
 * the configured seed type, together with the injected AI difficulty settings.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Economy;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonRewardOnInteractComponent : 
        AbstractAdventureMapEntityComponent
            <RewardOnInteractComponentOverridableData, RewardOnInteractComponentStaticData, IRewardOnInteractComponent>,
        IRewardOnInteractComponent
    {
        // INJECT
        [Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

        // PROPERTIES
        public Rewards.RuntimeReward Reward => OverridableData.Reward;
        public InteractionEffect InteractionEffect => OverridableData.InteractionEffect;
        
        // OVERRIDES
        public override MapEntityValidationResult CanInteract(int interactorId) =>
            OverridableData.InteractionRestriction.CanInteract(
                interactorId, AdventureFacade, Entity.InteractionStats, GetType(), FactionLookup);
        
        public override bool IsActive() =>
            OverridableData.InteractionRestriction.IsActive(Entity.InteractionStats);
        
        /// <summary>
        /// The restriction is queried exactly as CanInteract does it. Only its result type is kept.
        /// </summary>
        public override bool DidVisit(int interactorId) 
        {
            var result = OverridableData.InteractionRestriction.CanInteract(
                interactorId, AdventureFacade, Entity.InteractionStats, GetType(), FactionLookup).Result;
            // The entity counts as visited when the restriction says to ignore this interactor,
            // whether that means proceeding or stopping. Any interact result means it is not
            // visited yet.
            return result == MapEntityValidationResult.ResultType.IgnoreAndProceed ||
                   result == MapEntityValidationResult.ResultType.IgnoreAndStop;
        }

        /// <summary>
        /// The cost is a fixed 0.5 for every commander, unlike the troop dwelling, where it depends
        /// on pillage state and friendliness.
        /// </summary>
        public override float GetInteractionCost(int commanderId) =>
            0.5f;
        
        // FUNCTIONS
        public List<Common.Rewards.RuntimeRewardDataContainer> GetRuntimeRewardData(ICommanderState commander) =>
            RuntimeRewardUtilities.GetRewardData(
                Reward, RandomSeed(commander.Id, commander.TeamId, OverridableData.RandomSeedType), 
                commander.TeamId, _aiAdventureDifficultySettings);

        public Cost RewardCost => OverridableData.RewardCost;
    }
}
