using Fennelia.GameConfig;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Utilities;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	/// Random Event Definition read from the config files at runtime
	/// </summary>
	public interface IRandomEventDefinition : IManifestableObject
	{ 
		/// <summary>
		/// Random event type enum
		/// </summary>
		RandomEventType Type { get; }

		/// <summary>
		/// A unique name to identify this event internally
		/// </summary>
		string UniqueName { get; }

		/// <summary>
		/// Translation key for the title of the random event
		/// </summary>
		string NameKey { get; }
		
		/// <summary>
		/// Translation key for the description of what the random event does to you
		/// </summary>
		string DescriptionKey { get; }

		/// <summary>
		/// Translation key for the Event chain this random event belongs to
		/// </summary>
		string EventChainNameKey { get; }

		/// <summary>
		/// Determines whether this random event can be triggered once per game or as many times as score requirements steps are crossed
		/// </summary>
		bool IsReoccuring { get; }

		/// <summary>
		/// The chance of occurance (mapped to [0-100] range) that if stars align will trigger this random event
		/// </summary>
		float ChanceOfHappening { get; }

		/// <summary>
		/// Enum indicating when the random event should be evaluated for execution
		/// </summary>
		RandomEventEvaluationTrigger EventEvaluationTrigger { get; }

		/// <summary>
		/// Enum indicating how should the execution requirements should be evaluated (AND/OR)
		/// </summary>
		RandomEventRequirementEvaluationType RequirementEvaluationType { get; }

		/// <summary>
		/// List of requirements to trigger execution
		/// </summary>
		List<RandomEventRequirement> Requirements { get; }

		/// <summary>
		/// The recipient of the event outcomes
		/// </summary>
		RandomEventRecipient EventRecipient { get; }

		/// <summary>
		/// Artifact Types that are targeted by the event
		/// </summary>
		ArtifactTypes RecipientArtifactType { get; }

		/// <summary>
		/// Faction Index that is targeted by the event
		/// </summary>
		int RecipientFactionIndex { get; }

		/// <summary>
		/// Troop Index that is targeted by the event
		/// </summary>
		int RecipientUnitIndex { get; }

		/// <summary>
		/// Upgrade type that is targeted by the event
		/// </summary>
		TroopUpgradeType RecipientTroopUpgradeType { get; }

		/// <summary>
		/// The amount that is used for finding the desired recipient for the event
		/// </summary>
		int RecipientValue { get; }

		/// <summary>
		/// RuntimeReward associated with this Random Event
		/// </summary>
		RuntimeReward Reward { get; }

		/// <summary>
		/// RuntimePenalty associated with this Random Event
		/// </summary>
		RuntimePenalty Penalty { get; }
	}
}
