/*
 * Looks up a named waypoint's grid position in the identifier-to-location map returned by the map
 * entity facade.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
	using Fennelia.Grid;
	using SongsOfConquest.Client.Menu;
	using SongsOfConquest.Common.Economy;
	using SongsOfConquest.Common.Gamestate;
	using SongsOfConquest.Common.Gamestate.Troop;
	using SongsOfConquest.Common.Gamestate.Unit;
	using SongsOfConquest.Common.Localization;
	using SongsOfConquest.Common.Debugging;



	using UnityEngine;

	public static class CommonMapEntityFacadeExtensions
	{
		/// <summary>
		/// Returns false when the name is not a key of that map; name matching follows the map's
		/// own key comparison.
		/// </summary>
		public static bool TryGetWaypoint(this ICommonMapEntityFacade facade, string name, out Vector2Int position) =>
			facade.GetAllWaypointIdentifiersAndLocations().TryGetValue(name, out position);
	}
}
