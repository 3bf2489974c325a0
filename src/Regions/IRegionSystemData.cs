/*
 * Registry of regions over T data. Regions are created and registered with bounds, tiles, data,
 * base regions and doors, kept by id in All, and removed with Delete. Edges, doors and room ids
 * lead back to their regions through lookups. CreateBaseRegions lays base regions over the world
 * size, and Clear empties the registry.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using UnityEngine;

#nullable enable
namespace SongsOfConquest.Regions
{
    /// <summary>
    /// RegionSystem without Logic. <br/> 
    /// For separation of concerns, IRegionSystemData only keeps track of Regions <br/> 
    /// </summary>
    public interface IRegionSystemData<T> : IRegionSystemHelper<T>
            where T : new()
    {
        Dictionary<int, IRegion<T>> All { get; }
        BaseRegion<T>[] BaseRegions { get; }

        /// <summary>
        /// Resolves the id a new region takes from a requested one; CreateAndRegister's requestedId
        /// defaults to 0.
        /// </summary>
        int CalculateNextRegionId(int requestedId);
        IRegion<T> CreateAndRegister(Vector2Int min, Vector2Int max,
                                                HashSet<Vector2Int> tiles,
                                                T data, List<BaseRegion<T>> baseRegions, HashSet<Door> doors,
                                                Door door, int requestedId = 0);
        void RegisterEdges(HashSet<Edge> edges, IRegion<T> region);
        void UnregisterEdges(IRegion<T> region);
        void Delete(IRegion<T> region);
        void CreateBaseRegions(Vector2Int worldSize, int baseRegionSize);
        BaseRegion<T> GetBaseRegion(Vector2Int position);
        /// <summary>
        /// The result is nullable, so callers must handle a position with no region.
        /// </summary>
        IRegion<T>? GetRegion(Vector2Int position);
        List<IRegion<T>> GetFromEdge(Edge edge);
        List<IRegion<T>> GetFromDoor(Door door);
        IEnumerable<IRegion<T>> GetFromRoomId(int roomId);
        void RegisterRoom(IRegion<T> region, RegionRoomInfo room);
        /// <summary>
        /// Appends to a caller-supplied list instead of returning a new one.
        /// </summary>
        void FillNeighboursFromDoor(IRegion<T> currentRegion, Door door,
                                         List<IRegion<T>> neighbourListToFill);
        void Clear();
        IEnumerable<IRegion<T>> GetAllRegions();
        IEnumerable<RegionRoomInfo> GetAllRooms();
    }
}
