/*
 * Region of tiles carrying generic T data: id, centre, bounds, tile array, edges, doors, base
 * regions, a room assignment and its data. Neighbours are exposed all together and split into
 * door-reached and edge-reached sets. SetEdges assigns edges, SetDirty flags the region,
 * IsDisposed is settable, and Draw renders through a cartography converter with neighbours and
 * edges optionally shown.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using UnityEngine;


namespace SongsOfConquest.Regions
{
    public interface IRegion<T> where T : new()
    {
        void SetEdges(HashSet<Edge> edges);
        void Draw(ICartographyConverter converter, Color color,
                                                bool showNeighbours = false, bool showEdges = false);

        int Id { get; }
        Vector2Int Center { get; }
        Vector2Int Min { get; }
        Vector2Int Max { get; }
        Vector2Int[] Tiles { get; }
        HashSet<Edge> Edges { get; }
        HashSet<Door> Doors { get; }
        Door Door { get; }
        IEnumerable<IRegion<T>> Neighbours { get; }
        IEnumerable<IRegion<T>> DoorNeighbours { get; }
        IEnumerable<IRegion<T>> EdgeNeighbours { get; }
        void SetDirty();
        List<BaseRegion<T>> BaseRegions { get; }
        RegionRoomInfo Room { get; set; }
        T Data { get; }
        bool IsDisposed { get; set; }
        bool IsDoorRegion { get; }
    }
}
