/*
 * Holds the logic shared by the client, server and AI components. It exposes the reward, penalty
 * and destroy flag from overridable data, and resolves the header and text keys, letting custom
 * overrides win. Interaction checks go to the configured interaction restriction, and reward lists
 * are built for a commander with the same seed inputs the client and server use.
 */
using System;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using UnityEngine;
using Zenject;
using Math = System.Math;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonChooseRewardOnInteractComponent : AbstractAdventureMapEntityComponent<ChooseRewardOnInteractComponentOverridableData, ChooseRewardOnInteractComponentStaticData, IChooseRewardOnInteractComponent>, IChooseRewardOnInteractComponent
    {
        [Inject]
        private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

        public RuntimeReward Reward => OverridableData.Reward;
        public Penalties.RuntimePenalty Penalty => OverridableData.Penalty;
        public bool DestroyOnInteract => OverridableData.DestroyOnInteract;
        
        /// <summary>
        /// A non-empty CustomHeader replaces the entity's name key; LocalizationKey below follows
        /// the same rule, using CustomText and falling back to the static data key.
        /// </summary>
        public string HeaderLocalizationKey 
        {
            get 
            {
                if (!string.IsNullOrEmpty(OverridableData.CustomHeader))
                    return OverridableData.CustomHeader;

                return Entity.NameKey;
            }
        }

        public string LocalizationKey 
        {
            get 
            {
                if (!string.IsNullOrEmpty(OverridableData.CustomText))
                    return OverridableData.CustomText;
                return StaticData.LocalizationKey;
            }
        }
        public string SoundKey => StaticData.SoundKey;

        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            return OverridableData.InteractionRestriction.CanInteract(
                interactorId,
                AdventureFacade,
                Entity.InteractionStats,
                GetType(),
                FactionLookup);
        }

        /// <summary>
        /// A visit is inferred from the restriction's verdict: only IgnoreAndProceed and
        /// IgnoreAndStop count as visited, and every other result type counts as not visited.
        /// </summary>
        public override bool DidVisit(int interactorId)
        {
            var result =  OverridableData.InteractionRestriction.CanInteract(
                interactorId,
                AdventureFacade,
                Entity.InteractionStats,
                GetType(),
                FactionLookup);
            var resultType = result.Result; 

            return resultType == MapEntityValidationResult.ResultType.IgnoreAndProceed || resultType == MapEntityValidationResult.ResultType.IgnoreAndStop;
        }


        /// <summary>
        /// Every interactor pays the same fixed cost of 0.5.
        /// </summary>
        public override float GetInteractionCost(int interactorId)
        {
            return 0.5f;
        }

        public List<RuntimeRewardDataContainer> GetRuntimeRewardData(ICommanderState commander)
        {
            // The seed uses commander.Id where the client and server use interactorId, so the AI
            // sees the same list when those ids match.
            return RuntimeRewardUtilities.GetRewardData(Reward, RandomSeed(commander.Id,commander.TeamId, OverridableData.RandomSeedType), commander.TeamId, _aiAdventureDifficultySettings);
        }
    }
    
}
