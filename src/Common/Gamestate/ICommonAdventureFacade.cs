/*
 * Disposable entry point to the adventure game. It groups sub-facades for level, teams, troops,
 * artifacts, research, commanders, commands, bacterias and map entities, together with game-wide
 * values such as the seed, round, playtime and map settings. State leaves through Serialize and
 * comes back through Deserialize as a string, and game config is set from JSON.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ICommonAdventureFacade : IDisposable
    {
        ICommonLevelFacade Level { get; }

        ICommonTeamFacade Teams { get; }

        ICommonTroopFacade Troops { get; }

        IArtifactFacade Artifacts { get; }

        IResearchFacade Research { get; }

        ICommonCommanderFacade Commanders { get; }

        ICommonCommandsFacade Commands { get; }

        ICommonBacteriaFacade Bacterias { get; }

        ICommonMapEntityFacade MapEntities { get; }

        GameMode GameMode { get; }

        bool IsGameStarted { get; set; }
        int InstanceRandomSeed { get; set; }

        int AmountOfPerformedHostMigrations { get; set; }

        string Serialize();
        void Deserialize(string json);

        MapSettings MapSettings { get; set; }

        int SecondsPassed { get; }
        int RoundNumber
        {
            get;
        }
        int PlaytimeInSeconds { get; set; }

        void SetGameConfig(string json);

        List<GameCriteriaVariable> AllGameCriteriaVariables { get; }

        /// <summary>
        /// LoadCount and GameMode are read-only here, whereas IAdventureState exposes setters for
        /// both.
        /// </summary>
        int LoadCount { get; }
    }
}
