/*
 * Adapts a RandomEventDefinitionData handed in at construction to the IRandomEventDefinition
 * interface. Every property reads straight from that stored data object on each access. Id and
 * IsObsolete are the only exceptions: they return fixed values instead of reading the data.
 */
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure
{
    [Serializable]
    public class CustomRandomEventDefinition : IRandomEventDefinition
    {
        [SerializeField] private RandomEventDefinitionData _randomEventData = new RandomEventDefinitionData();

        /// <summary>
        /// Keeps the given data object itself and replaces the default instance from the field
        /// initializer. A null argument is not rejected, so it would only surface as a
        /// NullReferenceException when a property is first read.
        /// </summary>
        public CustomRandomEventDefinition(RandomEventDefinitionData data)
        {
            _randomEventData = data;
        }

        public RandomEventType Type => _randomEventData.Type;

        public string UniqueName => _randomEventData.UniqueName;

        public string NameKey => _randomEventData.NameKey;

        public string DescriptionKey => _randomEventData.DescriptionKey;

        public string EventChainNameKey => _randomEventData.EventChainNameKey;

        public bool IsReoccuring => _randomEventData.IsReoccuring;

        public float ChanceOfHappening => _randomEventData.ChanceOfHappening;

        public RandomEventEvaluationTrigger EventEvaluationTrigger => _randomEventData.EventEvaluationTrigger;

        public RandomEventRequirementEvaluationType RequirementEvaluationType => _randomEventData.RequirementEvaluationType;

        /// <summary>
        /// Hands out the data object's own list, so adding or removing requirements through it
        /// changes the wrapped definition.
        /// </summary>
        public List<RandomEventRequirement> Requirements => _randomEventData.Requirements;

        public RandomEventRecipient EventRecipient => _randomEventData.EventRecipient;

        public ArtifactTypes RecipientArtifactType => _randomEventData.RecipientArtifactType;

        public int RecipientFactionIndex => _randomEventData.RecipientFactionIndex;

        public int RecipientUnitIndex => _randomEventData.RecipientUnitIndex;

        public TroopUpgradeType RecipientTroopUpgradeType => _randomEventData.RecipientTroopUpgradeType;

        public int RecipientValue => _randomEventData.RecipientValue;

        public RuntimeReward Reward => _randomEventData.Reward;

        public RuntimePenalty Penalty => _randomEventData.Penalty;

        /// <summary>
        /// Every instance reports 0, so Id cannot tell two custom definitions apart.
        /// </summary>
        public ushort Id => 0; //We don't need it

        /// <summary>
        /// Fixed at false for every instance, whatever the data says.
        /// </summary>
        public bool IsObsolete => false; //This cannot be obsolete if we are loading it in
    }
}
