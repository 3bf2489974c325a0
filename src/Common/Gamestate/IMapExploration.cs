/*
 * One team's record of explored tiles: a byte array, a per-point test, exploring or unexploring a
 * radius around a point, exploring everything, and the explored points as a list.
 */
using Fennelia.Utilities;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Gamestate
{
    public interface IMapExploration
    {
        int TeamId
        {
            get;
        }

        byte[] ExploredTiles
        {
            get;
        }

        bool IsExplored(UnityEngine.Vector2Int point);

        IEnumerable<UnityEngine.Vector2Int> Explore(UnityEngine.Vector2Int point, int radius);

        void ExploreAll();

        void Unexplore(UnityEngine.Vector2Int point, int radius);

        List<UnityEngine.Vector2Int> GetExploredPointsAsList();
    }
}
