using System;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Regions;
using SongsOfConquest.Common.Triggers;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public interface IAdventureAi
	{
		/// <summary>
		/// Callback raised with the chosen decision just before it runs; it is settable, so one
		/// assignment replaces any earlier listener.
		/// </summary>
		Action<AiDecisionMadePayload> OnAboutToExecute { set; get; }

		/// <summary>
		/// Trigger the Ai system to evaluate all the different possible actions and with this evaluation decide what the AI should do next.
		/// </summary>
		void MakeDecision();
	}

	/// <summary>
	/// State the adventure AI keeps between decisions: fired triggers, blackboard objects and
	/// scripted registry entries.
	/// </summary>
	public interface IAiAdventureState
	{
		List<AiTriggerEntry> TriggeredTriggers { get; }
		List<IBlackboardObject> BlackboardObjects { get; }
		List<IAiRegistryData> ScriptedDataRegistryEntries { get; }
	}
}
