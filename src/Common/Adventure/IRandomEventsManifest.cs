using Fennelia.GameConfig;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	/// Manifest for Random Event Definition instances
	/// </summary>
	public interface IRandomEventsManifest
	{
		/// <summary>
		/// Returns the random event that should trigger based on score and on the dice roll result
		/// This function returns null if no random event should trigger 
		/// </summary>
		IRandomEventDefinition GetEligibleRandomEvent(ICommonAdventureFacade facade, RandomEventEvaluationTrigger eventEvaluationTrigger,float diceRoll, int teamId, int factionIndex);
		/// <summary>
		/// Returns all manifest entries
		/// </summary>
		List<IRandomEventDefinition> GetAll();
		/// <summary>
		/// Returns the random event definition based on its id
		/// </summary>
		IRandomEventDefinition Get(ushort id);

		/// <summary>
		/// Returns the random event definition whose UniqueName matches with the passed parameter
		/// </summary>
		/// <param name="uniqueName">UniqueName to match with</param>
		IRandomEventDefinition GetByUniqueName(string uniqueName);
    }
}
