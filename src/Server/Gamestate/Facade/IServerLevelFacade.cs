/*
 * Server level facade that also acts as map manager and map change subscriber. It exposes the map
 * format, per-team exploration, spawn points filtered by type or all together, and a setter for
 * the level start info.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using System.Collections.Generic;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public interface IServerLevelFacade : ICommonLevelFacade, IMapManager, IMapChangeSubscriber
    {
        MapFormat GetMapFormat();
        List<MapExploration> GetTeamExplorationStates();
        void InitialTeamExploration();

        IEnumerable<CommanderSpawnPoint> GetSpawnPoints(CommanderSpawnPointType spawnPointType);

        IEnumerable<CommanderSpawnPoint> GetAllSpawnPoints();

        void SetStartInfo(LevelStartInfo startInfo);
    }
}
