using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure
{
    /// <summary>
    /// This class defines all the data associated with a specific type of RandomEvent pulled in
    /// </summary>
    [CreateAssetMenu(fileName = "RandomEventsDefinition", menuName = "Commanders/RandomEvents/RandomEventsDefinition")]
    public class InternalRandomEventDefinition : ManifestableObject, IRandomEventDefinition
    {
        /// <summary>
        /// Holds the same data block as the custom definition, so both sources share one set of
        /// fields.
        /// </summary>
        [SerializeField] private RandomEventDefinitionData _randomEventData = new RandomEventDefinitionData();

        public RandomEventType Type => _randomEventData.Type;

        public string UniqueName => _randomEventData.UniqueName;
        
        public string NameKey => _randomEventData.NameKey;

        public string DescriptionKey => _randomEventData.DescriptionKey;

        public string EventChainNameKey => _randomEventData.EventChainNameKey;

        public bool IsReoccuring => _randomEventData.IsReoccuring;

        public float ChanceOfHappening => _randomEventData.ChanceOfHappening;

        public RandomEventEvaluationTrigger EventEvaluationTrigger => _randomEventData.EventEvaluationTrigger;

        public RandomEventRequirementEvaluationType RequirementEvaluationType => _randomEventData.RequirementEvaluationType;

        public List<RandomEventRequirement> Requirements => _randomEventData.Requirements;

        public RandomEventRecipient EventRecipient => _randomEventData.EventRecipient;

        public ArtifactTypes RecipientArtifactType => _randomEventData.RecipientArtifactType;

        public int RecipientFactionIndex => _randomEventData.RecipientFactionIndex;

        public int RecipientUnitIndex => _randomEventData.RecipientUnitIndex;

        public TroopUpgradeType RecipientTroopUpgradeType => _randomEventData.RecipientTroopUpgradeType;

        public int RecipientValue => _randomEventData.RecipientValue;

        public RuntimeReward Reward => _randomEventData.Reward;

        public RuntimePenalty Penalty => _randomEventData.Penalty;
    }

    [Serializable]
    public class RandomEventDefinitionData
    {
        public RandomEventType Type;
        public string UniqueName;
        public string NameKey;
        public string DescriptionKey;
        public string EventChainNameKey;
        public bool IsReoccuring;

        /// <summary>
        /// A probability between 0 and 1, checked only after all requirements pass; the default of
        /// 1 means the event always fires once eligible.
        /// </summary>
        [Tooltip("The chance of this event happening once all the requirements are met")]
        [Range(0f, 1f)]
        public float ChanceOfHappening = 1;

        /// <summary>
        /// Hidden in the level editor, so map-defined events keep the default trigger unless it is
        /// set elsewhere.
        /// </summary>
        [LevelEditorHide]
        public RandomEventEvaluationTrigger EventEvaluationTrigger;

        [Header("Requirements")]
        public RandomEventRequirementEvaluationType RequirementEvaluationType;
        public List<RandomEventRequirement> Requirements = new List<RandomEventRequirement>();


        #region Recipient

        [Header("Recipient")]
        public RandomEventRecipient EventRecipient;

        #region RecipientHelperProperties

        /// <summary>
        /// Shows the faction index on these types of recipients
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        private bool ShowRecipientFactionIndexEditor()
        {
            // The five Show methods below are named by string in LevelEditorShowIf. Preserve keeps
            // them from being stripped, because nothing calls them directly, and renaming one
            // breaks its attribute.
            return EventRecipient == RandomEventRecipient.CommanderWithSpecificTroop ||
                   EventRecipient == RandomEventRecipient.CommanderWithSpecificTroopOfAtLeastSize;
        }

        /// <summary>
        /// Shows the unit index on these types of recipients
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        private bool ShowRecipientUnitIndexEditor()
        {
            return EventRecipient == RandomEventRecipient.CommanderWithSpecificTroop ||
                   EventRecipient == RandomEventRecipient.CommanderWithSpecificTroopOfAtLeastSize;
        }

        /// <summary>
        /// Shows the troop upgrade type on these types of recipients
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        private bool ShowRecipientTroopUpgradeTypeEditor()
        {
            return EventRecipient == RandomEventRecipient.CommanderWithSpecificTroop ||
                   EventRecipient == RandomEventRecipient.CommanderWithSpecificTroopOfAtLeastSize;
        }

        /// <summary>
        /// Shows the Recipient value on these types of recipients
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        private bool ShowRecipientRecipientValueEditor()
        {
            // These recipients compare commanders against RecipientValue, including the
            // specific-troop recipient that also checks a minimum size.
            return EventRecipient == RandomEventRecipient.CommanderClosestToExperience ||
                   EventRecipient == RandomEventRecipient.CommanderClosestToArmyValue ||
                   EventRecipient == RandomEventRecipient.CommanderClosestToTotalTroopSize ||
                   EventRecipient == RandomEventRecipient.CommanderWithSpecificTroopOfAtLeastSize ||
                   EventRecipient == RandomEventRecipient.CommanderClosestToLevel;
        }

        /// <summary>
        /// Shows the artifact type on these types of recipients
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        private bool ShowRecipientArtifactTypeEditor()
        {
            // Only the artifact-based recipients use RecipientArtifactType; for all other
            // recipients it keeps its default.
            return EventRecipient == RandomEventRecipient.CommanderWithSpecificEquippedArtifact ||
                   EventRecipient == RandomEventRecipient.CommanderWithSpecificOwnedArtifact;
        }

        #endregion

        /// <summary>
        /// Which artifact to look at for events linked to a specific artifact.
        /// </summary>
        [LevelEditorShowIf(nameof(ShowRecipientArtifactTypeEditor))]
        public ArtifactTypes RecipientArtifactType = ArtifactTypes.RandomEvent5;

        /// <summary>
        /// Which faction to look at
        /// </summary>
        [LevelEditorShowIf(nameof(ShowRecipientFactionIndexEditor))]
        public int RecipientFactionIndex = 1;

        /// <summary>
        /// Which troop to look for (TroopUpgradeType is defined in the definiton file)
        /// </summary>
        [LevelEditorShowIf(nameof(ShowRecipientUnitIndexEditor))]
        public int RecipientUnitIndex = 1;

        /// <summary>
        /// Which troop to look for (TroopUpgradeType is defined in the definiton file)
        /// </summary>
        [LevelEditorShowIf(nameof(ShowRecipientTroopUpgradeTypeEditor))]
        public TroopUpgradeType RecipientTroopUpgradeType;

        /// <summary>
        /// General value to compare to
        /// Ex If the reward was based on AtLeastHighestArmyValue, it should use this value to compare to
        /// Ex for a specific value stat, this can also be used
        /// </summary>
        [LevelEditorShowIf(nameof(ShowRecipientRecipientValueEditor))]
        public int RecipientValue;

        #endregion

        #region Rewards

        /// <summary>
        /// Reward and Penalty start as new instances, so they are never null after construction,
        /// even when left unset.
        /// </summary>
        [Header("Effects")]
        public RuntimeReward Reward = new RuntimeReward();

        #endregion

        #region Penalties

        public RuntimePenalty Penalty = new RuntimePenalty();

        #endregion
    }
}
