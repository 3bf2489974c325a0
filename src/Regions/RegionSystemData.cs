/*
 * Keeps the registry for one map's regions: regions by id, the regions sharing each edge or door,
 * the regions in each room, and a grid of base regions that serves as a spatial index.
 * CreateBaseRegions builds the grid that GetRegion searches, and CreateAndRegister adds each new
 * region to the base regions it is given. Doors are registered on creation, while edges and rooms
 * are registered through separate calls, and Delete undoes the edge, door and room entries.
 * Registering or unregistering edges and doors calls SetDirty on the region and on the others
 * sharing that edge or door. Clear resets the registry and the id counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Regions
{
    public class RegionSystemData<T> : IRegionSystemData<T>, IRegionSystemHelper<T> where T : new()
    {
        public Dictionary<int, IRegion<T>> All => _regions;
        public BaseRegion<T>[] BaseRegions => _baseRegions;
        
        Dictionary<int, IRegion<T>> _regions = new Dictionary<int, IRegion<T>>();
        Dictionary<Edge, List<IRegion<T>>> _edges = new Dictionary<Edge, List<IRegion<T>>>();
        Dictionary<Door, List<IRegion<T>>> _doors = new Dictionary<Door, List<IRegion<T>>>();
        Dictionary<int, List<IRegion<T>>> _rooms = new Dictionary<int, List<IRegion<T>>>();

        /// <summary>
        /// Highest id handed out so far; new ids come from incrementing it, so the first is 1.
        /// </summary>
        int _regionIdCounter = 0;
        
        BaseRegion<T>[] _baseRegions = Array.Empty<BaseRegion<T>>();
        Vector2Int _baseRegionLayout = Vector2Int.zero;
        int _baseRegionSize = 0;

        /// <summary>
        /// Previews the id CreateNextRegionId would give, without advancing the counter. A
        /// requested id is kept only if it lies in 1..counter and is unused; otherwise the next new
        /// id is returned. With counter 5 and ids {1,2,4,5}, requesting 3 gives 3, while requesting
        /// 2 or 9 gives 6.
        /// </summary>
        public int CalculateNextRegionId(int requestedId)
        {
            if (requestedId <= 0 || requestedId > _regionIdCounter || _regions.ContainsKey(requestedId)) 
                return _regionIdCounter + 1;
            else 
                return requestedId;
        }
        
        /// <summary>
        /// Same rule as CalculateNextRegionId, but a fresh id increments _regionIdCounter; reusing
        /// a freed id leaves the counter unchanged.
        /// </summary>
        int CreateNextRegionId(int requestedId)
        {
            if (requestedId <= 0 || requestedId > _regionIdCounter || _regions.ContainsKey(requestedId))
            {
                _regionIdCounter++;
                return _regionIdCounter;
            }
            else
                return requestedId;
        }

        /// <summary>
        /// Builds the region under an id that the id rule keeps unused, adds it to the id map,
        /// registers its doors and appends it to each given base region so position lookups can
        /// find it. Its edges and room are registered by separate calls.
        /// </summary>
        public IRegion<T> CreateAndRegister(Vector2Int min, Vector2Int max, HashSet<Vector2Int> tiles, T data, List<BaseRegion<T>> baseRegions, HashSet<Door> doors, Door door, int requestedId = 0)
        {
            var region = new Region<T>(CreateNextRegionId(requestedId), min, max, tiles, this, data, baseRegions, doors, door);
            _regions.Add(region.Id, region);
            
            RegisterDoors(doors, region);

            foreach (var baseRegion in baseRegions) baseRegion.Regions.Add(region);

            return region;
        }

        /// <summary>
        /// Unregistering dirties the regions that shared its edges or doors, and drops its room if
        /// it was the last member.
        /// </summary>
        public void Delete(IRegion<T> region)
        {
            _regions.Remove(region.Id);
            UnregisterEdges(region);
            UnregisterDoors(region);
            UnregisterRoom(region);
        }
        
        /// <summary>
        /// Splits the world into square cells, rounding up so that partial cells at the far edges
        /// are included. With a world of 100x70 and a size of 32, the layout is 4x3, and the last
        /// column spans x 96 to 100 because Max is clamped to the world size.
        /// </summary>
        public void CreateBaseRegions(Vector2Int worldSize, int baseRegionSize)
        {
            _baseRegionSize = baseRegionSize;

            var layoutX = Mathf.CeilToInt((float)worldSize.x / baseRegionSize);
            var layoutY = Mathf.CeilToInt((float)worldSize.y / baseRegionSize);
            
            _baseRegionLayout = new Vector2Int(layoutX, layoutY);
            _baseRegions = new BaseRegion<T>[layoutX * layoutY];

            for (var x = 0; x < layoutX; x++)
            {
                for (var y = 0; y < layoutY; y++)
                {
                    var min = new Vector2Int(x * baseRegionSize, y * baseRegionSize);
                    var max = new Vector2Int(Mathf.Clamp(x * baseRegionSize + baseRegionSize, 0, worldSize.x), Mathf.Clamp(y * baseRegionSize + baseRegionSize, 0, worldSize.y));

                    // Cells are stored row by row at index x + y * layoutX.
                    var index = PointToIndex(_baseRegionLayout, new Vector2Int(x, y));
                    _baseRegions[index] = new BaseRegion<T> { Min = min, Max = max };
                }
            }
        }

        /// <summary>
        /// Finds the cell by floor division; PointToIndex clamps the cell coordinates into the
        /// grid, so positions outside the world map to an edge cell. The range check returns null
        /// when the grid is empty, as after Clear.
        /// </summary>
        public BaseRegion<T> GetBaseRegion(Vector2Int position)
        {
            var baseRegionX = Mathf.FloorToInt((float)position.x / _baseRegionSize);
            var baseRegionY = Mathf.FloorToInt((float)position.y / _baseRegionSize);
            var baseRegionIndex = PointToIndex(_baseRegionLayout, new Vector2Int(baseRegionX, baseRegionY));
            
            if (baseRegionIndex < 0 || baseRegionIndex >= _baseRegions.Length)
                return null;
            
            return _baseRegions[baseRegionIndex];
        }

        /// <summary>
        /// Narrows the search to the cell's regions, checks each bounding box inclusively and then
        /// scans its tiles; the first region holding the tile is returned, or null.
        /// </summary>
        public IRegion<T> GetRegion(Vector2Int position)
        {
            var baseRegion = GetBaseRegion(position);

            if (baseRegion?.Regions == null)
                return null;

            foreach (var region in baseRegion.Regions)
            {
                if (position.x >= region.Min.x && position.x <= region.Max.x &&
                    position.y >= region.Min.y && position.y <= region.Max.y)
                {
                    foreach (var t in region.Tiles)
                    {
                        if (t == position)
                        {
                            return region;
                        }
                    }
                }
            }
            
            return null;
        }

        public IEnumerable<IRegion<T>> GetAllRegions()
        {
            return _regions.Select(kvp => kvp.Value);
        }

        /// <summary>
        /// Room info is read from the first region listed under each room id.
        /// </summary>
        public IEnumerable<RegionRoomInfo> GetAllRooms()
        {
            return _rooms.Select(kvp => kvp.Value.First().Room);
        }

        public void Clear()
        {
            // Dropping the grid makes GetRegion return null until CreateBaseRegions runs again;
            // resetting the counter restarts ids at 1.
            _baseRegions = Array.Empty<BaseRegion<T>>();
            _regionIdCounter = 0;
            _regions.Clear();
            _edges.Clear();
            _doors.Clear();
            _rooms.Clear();
        }

        /// <summary>
        /// Adds the region to each edge's list. When the edge is already known, every region on it,
        /// including the new one, is marked dirty; registering the same region twice logs an error
        /// instead of adding a duplicate. The region itself is marked dirty at the end.
        /// </summary>
        public void RegisterEdges(HashSet<Edge> edges, IRegion<T> region)
        {
            foreach (var edge in edges)
            {
                if (_edges.ContainsKey(edge))
                {
                    var list = _edges[edge];
                    
                    if (!list.Contains(region))
                        list.Add(region);
                    else
                        UnityEngine.Debug.LogError($"Region {region.Id} is already registered to this edge.");
                    
                    foreach (var r in list) r.SetDirty();
                }
                else
                    _edges.Add(edge, new List<IRegion<T>> {region});
            }
            
            region.SetDirty();
        }

        public void UnregisterEdges(IRegion<T> region)
        {
            foreach (var edge in region.Edges)
            {
                if (_edges.TryGetValue(edge, out var list))
                {
                    // Lists left empty stay in the dictionary, so GetFromEdge can return an empty
                    // list for such an edge.
                    list.Remove(region);
                    foreach (var r in list) r.SetDirty();
                }
            }

            region.SetDirty();
        }
        
        /// <summary>
        /// Works like RegisterEdges for doors, and adds the region to each door's list.
        /// </summary>
        void RegisterDoors(HashSet<Door> doors, IRegion<T> region)
        {
            foreach (var door in doors)
            {
                // Only doors representing multiple tiles with differning regions need registration
                if (!door.CanBeRegionDoor()) continue;
                
                if (_doors.ContainsKey(door))
                {
                    var list = _doors[door];
                    list.Add(region);
                    foreach (var r in list) r.SetDirty();
                }

                else
                    _doors.Add(door, new List<IRegion<T>> { region });
            }
            
            region.SetDirty();
        }
        
        void UnregisterDoors(IRegion<T> region)
        {
            foreach (var door in region.Doors)
            {
                if (_doors.TryGetValue(door, out var list))
                {
                    list.Remove(region);
                    foreach (var r in list) r.SetDirty();
                }
            }
            
            region.SetDirty();
        }

        /// <summary>
        /// Moves a region into a room, so region.Room must already be set because its Id is read
        /// first. A region already in a room (Id other than -1) is first taken out, which may
        /// delete that room. Moving a region from room 3, which holds 2 regions, to room 7 leaves
        /// room 3 with 1 region and adds the region to room 7's list and count.
        /// </summary>
        public void RegisterRoom(IRegion<T> region, RegionRoomInfo room)
        {
            if (region.Room.Id != -1) UnregisterRoom(region);
            
            if(_rooms.ContainsKey(room.Id))
                _rooms[room.Id].Add(region);
            else
                _rooms.Add(room.Id, new List<IRegion<T>> { region });
            
            region.Room = room;
            room.NumberOfRegions++;
        }

        /// <summary>
        /// Decrements the room's count and removes the room entry once it reaches zero; after that,
        /// GetFromRoomId returns null for that room.
        /// </summary>
        void UnregisterRoom(IRegion<T> region)
        {
            if (_rooms.TryGetValue(region.Room.Id, out var list))
                list.Remove(region);
            else
                UnityEngine.Debug.LogWarning($"Could not find room (Id: {region.Room.Id}) that region (Id: {region.Id}) is trying to unregister from");
            
            region.Room.NumberOfRegions--;
            if (region.Room.NumberOfRegions <= 0) 
                DeleteRoomFromId(region.Room.Id);
        }
        
        /// <summary>
        /// Collects neighbours through each door, then removes duplicates because several doors can
        /// lead to the same region.
        /// </summary>
        public IEnumerable<IRegion<T>> GetDoorNeighbours(IRegion<T> region)
        {
            var neighbours = new List<IRegion<T>>();
            
            foreach (var door in region.Doors)
            {
                FillNeighboursFromDoor(region, door, neighbours);
            }

            return neighbours.Distinct();
        }
        
        /// <summary>
        /// Regions meet at doors through door regions. A door region's neighbours are all other
        /// regions registered on its own door, while a multi-tile region's only neighbour through a
        /// door is the door region for that door. Other doors of a door region, doors failing
        /// CanBeRegionDoor and unregistered doors add nothing. A door not listed on the region, or
        /// a door with no door region, logs an error.
        /// </summary>
        public void FillNeighboursFromDoor(IRegion<T> region, Door door, List<IRegion<T>> neighbourListToFill)
        {
            if (!region.Doors.Contains(door))
            {
                UnityEngine.Debug.LogError($"Door {door.Hash} is not listed as connected to region {region.Id}");
                return;
            }
            
            if (!door.CanBeRegionDoor()) return;

            if (region.IsDoorRegion)
            {
                if (!door.Equals(region.Door)) return;
                
                var doorRegions = GetFromDoor(region.Door);
                if (doorRegions == null) return;
                
                foreach (var regionFromDoor in doorRegions)
                {
                    if (!Equals(regionFromDoor, region))
                        neighbourListToFill.Add(regionFromDoor);
                }
            }
            
            // Otherwise region will be a multi-tile
            else
            {
                var doorRegions = GetFromDoor(door);
                if (doorRegions == null) return;

                IRegion<T> match = null;
                
                foreach (var regionFromDoor in doorRegions)
                {
                    if (regionFromDoor.IsDoorRegion)
                    {
                        if (regionFromDoor.Door.Equals(door))
                        {
                            match = regionFromDoor;
                            break;
                        }
                    }
                }

                if (match != null)
                {
                    neighbourListToFill.Add(match);
                    return;
                }
                    
                UnityEngine.Debug.LogError($"Can't find actual region for door {door.Hash} when looking for door neighbours of region {region.Id}");
            }
        }
        
        /// <summary>
        /// Neighbours are every other region sharing one of this region's edges, without
        /// duplicates; edges that were never registered are skipped.
        /// </summary>
        public IEnumerable<IRegion<T>> GetEdgeNeighbours(IRegion<T> region)
        {
            var neighbours = new List<IRegion<T>>();
            
            foreach (var edge in region.Edges)
            {
                var regions = GetFromEdge(edge);
                if (regions == null) continue;
                
                foreach (var regionFromEdge in regions)
                {
                    if (!Equals(regionFromEdge, region))
                        neighbours.Add(regionFromEdge);
                }
            }

            return neighbours.Distinct();
        }

        /// <summary>
        /// Returns the registry's own list, so changing it changes the registry; returns null if
        /// the edge was never registered.
        /// </summary>
        public List<IRegion<T>> GetFromEdge(Edge edge)
        {
            if (!_edges.TryGetValue(edge, out var list)) return null;
            return list;
        }
        
        /// <summary>
        /// Returns the registry's own list for the door, or null if the door was never registered.
        /// </summary>
        public List<IRegion<T>> GetFromDoor(Door door)
        {
            if (!_doors.TryGetValue(door, out var list)) return null;
            return list;
        }

        public IEnumerable<IRegion<T>> GetFromRoomId(int roomId)
        {
            if (!_rooms.TryGetValue(roomId, out var list)) return null;
            return list;
        }

        void DeleteRoomFromId(int roomId)
        {
            _rooms.Remove(roomId);
        }

        /// <summary>
        /// Clamps the point into the grid before flattening it row by row. With a 4x3 grid, (1,2)
        /// gives 9, and (5,-1) is clamped to (3,0), giving 3.
        /// </summary>
        private static int PointToIndex(Vector2Int arraySize, Vector2Int point)
        {
            int w = arraySize.x, h = arraySize.y;
            int x = Mathf.Max(0, Mathf.Min(w - 1, point.x));
            int y = Mathf.Max(0, Mathf.Min(h - 1, point.y));
            return x + (y * w);
        }
    }
}
