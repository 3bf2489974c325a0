/*
 * Looks up and rolls random event definitions across one generic and four faction-specific
 * manifests assigned as serialized assets. GetEvent resolves a reference by unique name,
 * preferring the map's custom events over the manifests. GetRandomEvent seeds Unity's random
 * generator and draws one dice roll. It then asks the team's faction manifest for an eligible
 * event, falling back to the generic manifest with the same roll. The listing methods return the
 * definitions of all manifests or of one faction.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map; 
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Adventure
{
	
	[CreateAssetMenu(fileName="RandomEventsManager", menuName = "Commanders/RandomEvents/RandomEventsManager")]
	public class RandomEventsManager : ScriptableObject, IRandomEventsManager
	{
		[SerializeField]
		private RandomEventsManifest _genericManifest = null;
		
		[SerializeField]
		private RandomEventsManifest _arleonManifest = null;
		
		[SerializeField]
		private RandomEventsManifest _lothManifest = null;
		
		[SerializeField]
		private RandomEventsManifest _baryaManifest = null;

		[SerializeField]
		private RandomEventsManifest _ranaManifest = null;

		/// <summary>
		/// Search order is the map's custom events, then the Arleon, Loth, Barya and Rana
		/// manifests, then generic; the first match wins, so a custom event shadows a manifest
		/// event of the same unique name. A name found nowhere throws InvalidOperationException.
		/// </summary>
		public IRandomEventDefinition GetEvent(RandomEventReference reference, MapFormat currentMap)
		{
			var customEvent = currentMap.Metadata.GetCustomRandomEvents().FirstOrDefault(x => x.UniqueName == reference.UniqueName);   
			if(customEvent != null)
				return customEvent;

			// First lets check the arleon manifest
			var mapEvent = _arleonManifest.GetByUniqueName(reference.UniqueName);
			if (mapEvent != null)
				return mapEvent;
				
			mapEvent = _lothManifest.GetByUniqueName(reference.UniqueName);
			if (mapEvent != null)
				return mapEvent;
				
			mapEvent = _baryaManifest.GetByUniqueName(reference.UniqueName);
			if (mapEvent != null)
				return mapEvent;
				
			mapEvent = _ranaManifest.GetByUniqueName(reference.UniqueName);
			if (mapEvent != null)
				return mapEvent;
				
			mapEvent = _genericManifest.GetByUniqueName(reference.UniqueName);
			if (mapEvent != null)
				return mapEvent;

			throw new System.InvalidOperationException($"Unsupported unique name {reference.UniqueName}");
		}


		public IRandomEventDefinition GetRandomEvent(RandomEventEvaluationTrigger eventEvaluationTrigger, int factionIndex, int eventSeed, ICommonAdventureFacade facade, int teamId)
		{
			IRandomEventDefinition randomEvent = null;
			
			// Set the state, so we get identical choices across the board, (regardless of who owns the team now, or previously).
			Random.InitState(eventSeed);
			
			// Draw out dice roll value (that is unique from the event)
			float currentDiceRoll = Random.value;
			
			// First we need to do the listed faction specific random events
			var factionType = factionIndex.GetFactionTypeFromIndex();
			// Only Arleon, Loth, Barya and Rana have a manifest here; any other faction logs a
			// warning and falls through to the generic manifest.
			switch (factionType)
			{
				case FactionTypes.Arleon:
					// The seeded generator state carries into the manifest, so its Random.Range
					// pick among eligible events is also fixed by eventSeed.
					randomEvent = _arleonManifest.GetEligibleRandomEvent(facade, eventEvaluationTrigger, currentDiceRoll, teamId, factionIndex);
					break;
				case FactionTypes.Loth:
					randomEvent = _lothManifest.GetEligibleRandomEvent(facade, eventEvaluationTrigger, currentDiceRoll, teamId, factionIndex);
					break;
				case FactionTypes.Barya:
					randomEvent = _baryaManifest.GetEligibleRandomEvent(facade, eventEvaluationTrigger, currentDiceRoll, teamId, factionIndex);
					break;
				case FactionTypes.Rana:
					randomEvent = _ranaManifest.GetEligibleRandomEvent(facade, eventEvaluationTrigger, currentDiceRoll, teamId, factionIndex);
					break;   
				default:
					Debug.LogWarning($"No faction specific random events were found for faction:{factionType}. Needs to be added by a programmer!");
					break;
			}

			// The generic manifest reuses the same dice roll and receives faction index 0 rather
			// than the team's; null is returned if it has no eligible event either.
			if (randomEvent == null)
			{
				// if we fail to find one... lets check the generic events.
				randomEvent = _genericManifest.GetEligibleRandomEvent(facade, eventEvaluationTrigger, currentDiceRoll, teamId, 0);
			}

			return randomEvent;
		}

		public IEnumerable<IRandomEventDefinition> GetAllRandomEvents()
		{
			// Concatenates generic first, then the four faction manifests; unique names shared
			// across manifests are not deduplicated.
			List<IRandomEventDefinition> result = new List<IRandomEventDefinition>();
			result.AddRange(_genericManifest.GetAll());
			result.AddRange(_arleonManifest.GetAll());
			result.AddRange(_lothManifest.GetAll());
			result.AddRange(_baryaManifest.GetAll());
			result.AddRange(_ranaManifest.GetAll());
			return result;
		}

		public IEnumerable<IRandomEventDefinition> GetAllRandomEventsFromFaction(FactionTypes faction)
		{
			switch (faction)
			{
				case FactionTypes.Arleon:
					return _arleonManifest.GetAll();
				case FactionTypes.Loth:
					return _lothManifest.GetAll();
				case FactionTypes.Barya:
					return _baryaManifest.GetAll();
				case FactionTypes.Rana:
					return _ranaManifest.GetAll();
				// Factions without their own manifest get the generic events.
				default:
					return _genericManifest.GetAll();
			}
		}
	}
}
