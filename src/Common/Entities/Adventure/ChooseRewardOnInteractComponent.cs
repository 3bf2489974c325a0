/*
 * Declares the configuration for a map entity that offers rewards and penalties on interaction.
 * The blueprint holds the editor-set reward, penalty, restriction, seed type, destroy flag,
 * localization and sound. It splits them into per-entity overridable data and shared static data.
 * The result type carries the chosen rewards and penalties back as integer arrays.
 */
using System;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using UnityEngine;
using SongsOfConquest.Client.Entities.Adventure;
using Random = System.Random;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ChooseRewardOnInteractComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField] private InteractionRestriction _interactionRestriction = new();
        [SerializeField] private RuntimeReward _reward = new();
        [SerializeField] private RuntimePenalty _penalty = new();
        [SerializeField] private RandomSeedType _randomSeedType;
        [SerializeField] private bool _destroyOnInteract = true;
        [SerializeField] private string _localizationKey = "MapEntities/UnknownInteract";
        [SerializeField, Tooltip("Append a /{FactionName} after all localization keys")] 
        private bool _factionSpecificLocalization;
        [SerializeField] private string _soundKey;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // The restriction is cloned by serializing to JSON and back, so each entity gets its
            // own instance rather than the blueprint's object. Reward and penalty go through their
            // Copy methods.
            return new ChooseRewardOnInteractComponentOverridableData
            {
                RandomSeedType = _randomSeedType,
                Reward = _reward.Copy(),
                Penalty = _penalty.Copy(),
                DestroyOnInteract = _destroyOnInteract,
                InteractionRestriction = JsonUtility.FromJson<InteractionRestriction>(JsonUtility.ToJson(_interactionRestriction)),
            };
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            // Only the localization key, faction flag and sound key go here. Unlike the
            // overridable fields, they carry no LevelEditor attributes.
            return new ChooseRewardOnInteractComponentStaticData
            {
                LocalizationKey = _localizationKey,
                FactionSpecificLocalization = _factionSpecificLocalization,
                SoundKey = _soundKey
            };
        }
        public override Type ServerComponentType => typeof(ServerChooseRewardOnInteractComponent);
        public override Type ClientComponentType => typeof(ClientChooseRewardOnInteractComponent);

        public override Type AIComponentType => typeof(AIChooseRewardOnInteractComponent);
    }

    [Serializable]
    public class ChooseRewardOnInteractComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// Stored per entity, so each entity can use a different seed type from its blueprint's
        /// default.
        /// </summary>
        [LevelEditor("LevelEditor/RandomSeedType")]
        public RandomSeedType RandomSeedType;
        [LevelEditor("LevelEditor/Reward")] public RuntimeReward Reward;
        [LevelEditor("LevelEditor/Penalty")] public RuntimePenalty Penalty;
        [LevelEditor("LevelEditor/ChooseRewardOnInteractComponentOverridableData/DestroyOnInteract")]
        public bool DestroyOnInteract;
        /// <summary>
        /// Empty by default and never set by the blueprint, so only per-entity editing gives it a
        /// value; it is marked for profanity filtering, as is CustomText.
        /// </summary>
        [LevelEditor("LevelEditor/ChooseRewardOnInteractComponentOverridableData/CustomHeader")]
        [ProfanityFiltered]
        public string CustomHeader = "";
        [LevelEditor("LevelEditor/ChooseRewardOnInteractComponentOverridableData/CustomText")]
        [ProfanityFiltered]
        public string CustomText = "";
        [LevelEditor("LevelEditor/InteractionRestriction")]
        public InteractionRestriction InteractionRestriction = new();
    }

    public class ChooseRewardOnInteractComponentStaticData : IMapEntityComponentStaticData
    {
        public string LocalizationKey;
        public bool FactionSpecificLocalization;
        public string SoundKey;
    }

    /// <summary>
    /// Holds the selections made on interaction as two int arrays, one for rewards and one for
    /// penalties.
    /// </summary>
    [Serializable]
    public class ChooseRewardOnInteractResult : IMapEntityResult
    {
        public int[] ChosenRewards;
        public int[] ChosenPenalties;
    }
}
