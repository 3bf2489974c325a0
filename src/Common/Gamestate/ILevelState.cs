/*
 * Level state holding the map, the exploration list, map entity states and start info.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ILevelState
    {
        MapFormat Map { get; set; }

        List<MapExploration> Exploration { get; }

        List<IMapEntityState> MapEntityStates { get; }

        LevelStartInfo StartInfo { get; set; }
    }
}
