using System;

#nullable enable

namespace SongsOfConquest.Common.Map
{
    /// <summary>
    /// The Map class represents everything related to map loading, saving and initializing available maps.
    /// It also serves maps to the enviroment manager, enemy storage, adventure manager, battle manager, pathfinding.
    /// The current map is serialized to a MapFormat object for transport, and can be replaced by use of ReplaceMap.
    /// This will make everything load the new map.
    /// </summary>
    public interface IMapProvider
    {
        /// <summary>
        /// Raised after ReplaceMap; the silent flag on ReplaceMap is there to control notification.
        /// </summary>
        Action? OnMapReplaced { get; set; }

        MapFormat GetMap();
        void ReplaceMap(MapFormat map, bool silent);
    }
}
