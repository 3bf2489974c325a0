/*
 * Asset-backed list of random event definitions, with lookup by id or unique name and a
 * chance-gated pick of one eligible event.
 */
using System.Collections.Generic; 
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using System.Linq;

namespace SongsOfConquest.Common.Adventure
{
	[CreateAssetMenu(fileName="RandomEventsManifest", menuName = "Commanders/RandomEvents/RandomEventsManifest")]
	public class RandomEventsManifest : Utilities.AbstractManifest<InternalRandomEventDefinition>, IRandomEventsManifest
	{
		public IRandomEventDefinition Get(ushort id)
		{
			// SingleOrDefault returns null when no definition matches and throws if two share the
			// id; the unique-name lookup below behaves the same way.
			return _objects.SingleOrDefault(x => x.Id == id);
		}

		public IRandomEventDefinition GetByUniqueName(string uniqueName)
		{
			return _objects.SingleOrDefault(x => x.UniqueName == uniqueName);
		}
		
		public List<IRandomEventDefinition> GetAll()
		{
			// Builds a new list on each call.
			return _objects.Cast<IRandomEventDefinition>().ToList();
		}

		public IRandomEventDefinition GetEligibleRandomEvent(ICommonAdventureFacade facade, RandomEventEvaluationTrigger eventEvaluationTrigger, float diceRoll, int teamId, int factionIndex)
		{
			IRandomEventDefinition result = null;
			// An event passes the roll when diceRoll >= 1 - ChanceOfHappening; e.g. chance 0.25
			// needs a roll of at least 0.75, and chance 1 passes on any roll.
			var eligibleEvents = _objects.Where(x => diceRoll >= 1f - x.ChanceOfHappening
			                                         && x.EventEvaluationTrigger == eventEvaluationTrigger
			                                         && x.DoesMeetRequirements(facade, teamId)).ToArray();
			if (eligibleEvents.Length != 0)
			{
				// Random.Range with int bounds excludes the upper bound, so each eligible event is
				// equally likely whatever its chance.
				result = eligibleEvents[Random.Range(0, eligibleEvents.Length)];
			}

			return result;
		}
		
		protected override string StripNameForEnum(string name) 
		{
			return name.Replace("RandomEvent", string.Empty);
		}

	}
}
