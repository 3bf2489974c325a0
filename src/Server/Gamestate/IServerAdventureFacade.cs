/*
 * Server root of the adventure game state. It bundles the level, team, commander, troop, artifact,
 * research, command and map entity facades with the global bacteria node, client counts, unique
 * ids and round creation. OnSetup is a settable callback that receives the reason setup ran.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate.Facade;

namespace SongsOfConquest.Server.Gamestate
{
    public enum SetupReason
    {
        NewGame,
        LoadGame,
        HostMigration,
        /// <summary>
        /// Alias of NewGame, so both names hold the value 0.
        /// </summary>
        Default = NewGame,
    }

    public interface IServerAdventureFacade : ICommonAdventureFacade, IDisposable
    {
        Action<SetupReason> OnSetup { get; set; }

        IServerLevelFacade Level { get; }
        IServerTeamFacade Teams { get; }
        IServerCommanderFacade Commanders { get; }
        IServerTroopFacade Troops { get; }
        IServerArtifactFacade Artifacts { get; }
        IServerResearchFacade Research { get; }
        IServerCommandsFacade Commands { get; }
        IServerMapEntityFacade MapEntities { get; }

        IBacteriaOwner GetGlobalNode();
        void SetGameMode(GameMode gameMode);

        int ClientCount { get; }
        List<int> ClientsReadyToSync { get; set; }

        int GenerateUniqueId();
        AdventureRound CreateRoundData(TurnStyle turnStyle);
    }
}
