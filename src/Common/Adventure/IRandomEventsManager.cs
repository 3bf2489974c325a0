using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	/// Manager for generation same random numbers for both misc clicks (just once per game not client side spam) and across all clients too
	/// </summary>
	public interface IRandomEventsManager
	{
		/// <summary>
		/// Gets the eligible random event for a team based on it's state. eventSeed is the same for all client for the same feature as the actual random outcomes for the event and this is meant to be a randomizer to determine the event itself (identical across the game)
		/// </summary>
		IRandomEventDefinition GetRandomEvent(RandomEventEvaluationTrigger eventEvaluationTrigger, int factionIndex, int eventSeed, ICommonAdventureFacade facade, int teamId);

		/// <summary>
		/// Gets a certain event that didn't happen yet
		/// </summary>
		IRandomEventDefinition GetEvent(RandomEventReference reference, MapFormat currentMap);

		/// <summary>
		/// fetches all random events from the manifest
		/// </summary>
		IEnumerable<IRandomEventDefinition> GetAllRandomEvents();

		/// <summary>
		///Fetches all random events from specified faction from the manifest
		/// </summary>
		IEnumerable<IRandomEventDefinition> GetAllRandomEventsFromFaction(FactionTypes faction);
	}
}
