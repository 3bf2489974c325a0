/*
 * Serializable AI adventure state that holds fired trigger entries, blackboard objects and
 * scripted registry data; each property returns its backing list itself, so callers read and add
 * to the stored list directly.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
	[System.Serializable]
	public class AiAdventureState : IAiAdventureState
	{
		[SerializeField]
		private List<AiTriggerEntry> _triggerIdentifiers = new List<AiTriggerEntry>();

		/// <summary>
		/// SerializeReference lets Unity store these interface-typed elements with their concrete
		/// types.
		/// </summary>
		[SerializeReference]
		private List<IBlackboardObject> _blackboardObjects = new List<IBlackboardObject>();

		[SerializeReference]
		private List<IAiRegistryData> _scriptedDataRegistryEntries = new List<IAiRegistryData>();

		public List<AiTriggerEntry> TriggeredTriggers => _triggerIdentifiers;
		public List<IBlackboardObject> BlackboardObjects => _blackboardObjects;
		public List<IAiRegistryData> ScriptedDataRegistryEntries => _scriptedDataRegistryEntries;
	}
}
