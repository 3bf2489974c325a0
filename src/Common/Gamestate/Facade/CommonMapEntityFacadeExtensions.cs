namespace SongsOfConquest.Common.Gamestate.Facade
{
	using Fennelia.Grid;
	using SongsOfConquest.Client.Interaction.Events;
	using SongsOfConquest.Client.Menu;
	using SongsOfConquest.Client.Menu.SpecificMenus;
	using SongsOfConquest.Common.Economy;
	using SongsOfConquest.Common.Gamestate;
	using SongsOfConquest.Common.Gamestate.Construction;
	using SongsOfConquest.Common.Gamestate.Defense;
	using SongsOfConquest.Common.Gamestate.Exploration;
	using SongsOfConquest.Common.Gamestate.Generation.Structures;
	using SongsOfConquest.Common.Gamestate.Harvesting;
	using SongsOfConquest.Common.Gamestate.Inventory;
	using SongsOfConquest.Common.Gamestate.Troop;
	using SongsOfConquest.Common.Gamestate.Unit;
	using SongsOfConquest.Common.Gamestate.Unit.Profession;
	using SongsOfConquest.Common.Localization;
	using SongsOfConquest.Common.Debugging;
	using SongsOfConquest.Common.Gamestate.Commander.CrossClass.RoleQuests.RoleQuestData;
	using SongsOfConquest.Common.Gamestate.Commander.Experience;
	using SongsOfConquest.Common.Gamestate.Commander.LocalSpecific;
	using SongsOfConquest.Common.Gamestate.Commander.Skill;
	using SongsOfConquest.Common.Gamestate.DungeonCrawl;

	using DebugMenu = SongsOfConquest.Common.Debugging.DebugMenu;


	using UnityEngine;

	public static class CommonMapEntityFacadeExtensions
	{
		/// <summary>
		/// Looks a waypoint up by its name in the facade's name-to-cell map. Returns false when no
		/// waypoint has that exact name; position is then left at its default value.
		/// </summary>
		public static bool TryGetWaypoint(this ICommonMapEntityFacade facade, string name, out Vector2Int position) =>
			facade.GetAllWaypointIdentifiersAndLocations().TryGetValue(name, out position);
	}
}
