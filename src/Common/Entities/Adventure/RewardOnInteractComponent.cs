/*
 * Editor blueprint for a reward-on-interact map entity. Its serialized settings become a
 * per-instance overridable data object, in which the reward, penalty and cost are copied and the
 * interaction restriction is cloned through a JsonUtility round trip. They also become static data
 * holding the prompt type and sound key. The blueprint also names the server, client and AI
 * component types built from it.
 */
using System;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class RewardOnInteractComponent : AbstractMapEntityComponentBlueprint
    {
        // SERIALIZED FIELDS
        [SerializeField] private RandomSeedType _randomSeedType;
        /// <summary>
        /// This instance is passed into the overridable data as a copy, like the reward,
        /// penalty and cost.
        /// </summary>
        [SerializeField] private InteractionRestriction _interactionRestriction = new ();
        [SerializeField] private Rewards.RuntimeReward _reward = new ();
        [SerializeField] private Penalties.RuntimePenalty _penalty = new ();
        /// <summary>
        /// The effect defaults to LeaveBlocking, and the interaction text falls back to a generic
        /// unknown-interaction key.
        /// </summary>
        [SerializeField] private InteractionEffect _interactionEffect = InteractionEffect.LeaveBlocking;
        [SerializeField] private string _localizationKey = "MapEntities/UnknownInteract";
        [SerializeField] private Economy.Cost _rewardCost = new Economy.Cost();
        /// <summary>
        /// The prompt type and sound key go only into static data, not into the per-instance data a
        /// level can override.
        /// </summary>
        [SerializeField] private RewardPromptType _promptType;
        [SerializeField] private string _soundKey;
        
        // OVERRIDES
        public override IMapEntityComponentOverridableData CreateOverridableData() =>
            new RewardOnInteractComponentOverridableData
            {
                RandomSeedType = _randomSeedType,
                Reward = _reward.Copy(),
                Penalty = _penalty.Copy(),
                RewardCost = _rewardCost.Copy(),
                InteractionEffect = _interactionEffect,
                InteractionRestriction = JsonUtility.FromJson<InteractionRestriction>(JsonUtility.ToJson(_interactionRestriction)),
                LocalizationKey = _localizationKey
            };

        /// <summary>
        /// Static data holds plain values, so nothing is copied here.
        /// </summary>
        public override IMapEntityComponentStaticData CreateStaticData() =>
            new RewardOnInteractComponentStaticData
            {
                PromptType = _promptType,
                SoundKey = _soundKey
            };
            
        /// <summary>
        /// Each runtime role builds its own component type from this single blueprint.
        /// </summary>
        public override Type ServerComponentType => typeof(ServerRewardOnInteractComponent);
        public override Type ClientComponentType => typeof(ClientRewardOnInteractComponent);
        public override Type AIComponentType => typeof(AIRewardOnInteractComponent);
    }
}
