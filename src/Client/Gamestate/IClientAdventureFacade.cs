/*
 * Groups the client adventure facades behind one disposable root: level, teams, troops, artifacts,
 * research, commanders, commands and map entities. It also exposes the game result and a call that
 * prepares state for host migration.
 */
using System;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Client.Gamestate
{
	public interface IClientAdventureFacade : ICommonAdventureFacade, IDisposable
	{
		IClientLevelFacade Level { get; }
		IClientTeamFacade Teams { get; }
		IClientTroopFacade Troops { get; }
		IClientArtifactFacade Artifacts { get; }
		IClientResearchFacade Research { get; }
		IClientCommanderFacade Commanders { get; }
		IClientCommandsFacade Commands { get; }
		IClientMapEntityFacade MapEntities { get; }

		AdventureGameResult Result { get; }

		void PrepareStateForHostMigration();
	}
}
