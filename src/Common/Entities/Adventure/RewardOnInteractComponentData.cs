/*
 * Data holders for the reward-on-interact component. The serializable overridable part tags every
 * field for the level editor under the World content profile. The static part carries the sound
 * key and prompt type.
 */
using System;
using SongsOfConquest.Common.Rewards;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class RewardOnInteractComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/RandomSeedType", false, ContentProfileType.World)] public RandomSeedType RandomSeedType;
        /// <summary>
        /// Only InteractionRestriction gets a default instance. Reward, Penalty and RewardCost stay
        /// null unless assigned, as the blueprint does when it creates this data.
        /// </summary>
        [LevelEditor("LevelEditor/InteractionRestriction", false, ContentProfileType.World)] public InteractionRestriction InteractionRestriction = new InteractionRestriction();
        [LevelEditor("LevelEditor/Reward", false, ContentProfileType.World)] public Rewards.RuntimeReward Reward;
        [LevelEditor("LevelEditor/Penalty", false, ContentProfileType.World)] public Penalties.RuntimePenalty Penalty;
        [LevelEditor("LevelEditor/RewardOnInteractComponentOverridableData/Effect", false, ContentProfileType.World)] public InteractionEffect InteractionEffect;
        /// <summary>
        /// This is free text that a level can override, so it is marked ProfanityFiltered.
        /// </summary>
        [LevelEditor("LevelEditor/RewardOnInteractComponentOverridableData/InteractionText", false, ContentProfileType.World)] [ProfanityFiltered] public string LocalizationKey;
        [LevelEditor("LevelEditor/RewardOnInteractComponentOverridableData/Cost", false, ContentProfileType.World)] public Economy.Cost RewardCost;
    }

    /// <summary>
    /// Unlike the overridable data, this class is not marked Serializable and has no level editor
    /// tags.
    /// </summary>
    public class RewardOnInteractComponentStaticData : IMapEntityComponentStaticData
    {
        public string SoundKey;
        public RewardPromptType PromptType;
    }
}
