using UnityEngine;
using System.Collections.Generic;
using Fennelia.Cartography;
using System;

namespace SongsOfConquest.Regions
{

    /// <summary>
    /// Splits the map into regions linked by edges and doors, and keeps their data.
    /// </summary>
    public interface IRegionManager<T> where T : new()
    {
        public Action? OnRegionsRebuilt { get; set; }
        /// <summary>
        /// Raised with the region id before a region is deleted, so listeners can drop references.
        /// </summary>
        public Action<OnRegionPreDeletePayload>? OnRegionPreDelete { get; set; }

        /// <summary>
        /// Calling this method will recalculate all base regions and their neighbours.
        /// And finally executing OnRegionsRebuilt action;
        /// Will rebuild data objects too.
        /// 
        /// </summary>
        void Rebuild(Vector2Int worldSize);

        IRegionSystemData<T> Data { get; } 
        /// <summary>
        /// Rebuilds only around the given positions rather than the whole map.
        /// </summary>
        void RebuildAtPositions(IEnumerable<Vector2Int> positions);


        /// <summary>
        /// This method will free up the data objects and let them refilled by IRegionDataFiller;
        /// Should be used for when a door is destroyed. So nothing else is effected;
        /// </summary>
        void RefillRegionWithData(T regionData, Vector2Int[] tiles);
        /// <summary>
        /// Recomputes the room grouping of every region.
        /// </summary>
        void RecalculateAllRooms();
    }
}
