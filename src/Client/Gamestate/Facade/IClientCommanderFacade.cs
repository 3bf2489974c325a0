/*
 * Adds client display queries on commanders by id: short names, titles, descriptions, portrait
 * loaders, and detail sets for own, hostile and minimap views, plus a cache rebuild. Hostile
 * details default to no scouting provider key and a comparison commander id of -1, and own details
 * default to forAdventureHud false.
 */
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public interface IClientCommanderFacade : ICommonCommanderFacade
	{
		void RebuildCache();
		string GetShortName(int id);
		string GetDescription(int id);
		string GetTitle(int id);
		IDynamicPortraitLoader GetPortraitLoader(int id);
		IDetails GetHostileDetails(int id, ScoutingDetailLevel scoutingDetailLevel, string scoutingProviderKey = null, int comparisonCommanderId = -1);
		IDetails GetDetails(int id, bool forAdventureHud = false);
		IDetails GetDetailsForMinimap(int commanderId);
	}
}
