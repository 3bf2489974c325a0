/*
 * Holds one region of a tile grid: its bounds, tiles, edge and door sets, the base regions it was
 * built from, data of type T, and the door it stands for, if any. Neighbour lists are filled
 * lazily through the helper: SetDirty marks them stale, and the next read of any neighbour
 * property rebuilds all three. Equality and hashing use only Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drawing;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;
using static Drawing.Draw;

namespace SongsOfConquest.Regions
{
	/// <summary>
	/// RegionManagerExtensions reads this to filter regions by room id and to rank them by
	/// NumberOfRegions; a Region starts with Id -1 and zero regions.
	/// </summary>
	public class RegionRoomInfo
	{
		public int Id;
		public int NumberOfRegions;
	}
	
	public class Region<T> : IEquatable<IRegion<T>>, IRegion<T>
		where T : new()
	{
		public RegionRoomInfo Room { get; set; } = new RegionRoomInfo { Id = -1, NumberOfRegions = 0 };
		
		private int _id;
		
		private Vector2Int _min;
		private Vector2Int _max;
		private Vector2Int[] _tiles;
		private HashSet<Edge> _edges;
		private HashSet<Door> _doors;
		private readonly Door _door;
		private List<BaseRegion<T>> _baseRegions;
		private IRegionSystemHelper<T> _helper;
		private List<IRegion<T>> _neighbours;
		private List<IRegion<T>> _edgeNeighbours;
		private List<IRegion<T>> _doorNeighbours;

		//Dirty flag around this, so it is recalculated when neighbours are requested
		private bool _isDirty;

		private T _data;

		private bool _regionIsDisposed;
		private float2 _tileSize = new(1f, 1f);
		private float3 _planeNormal = new(0, 1, 0);

		public int Id => _id;
		public Vector2Int Center => new((_min.x + _max.x) / 2, (_min.y + _max.y) / 2);
		public Vector2Int Min => _min;
		public Vector2Int Max => _max;
		public Vector2Int[] Tiles => _tiles;
		public HashSet<Edge> Edges => _edges;
		public HashSet<Door> Doors => _doors;
		public Door Door => _door;
		public IEnumerable<IRegion<T>> Neighbours
		{
			get
			{
				// _isDirty starts false, so until SetDirty is first called each neighbour property
				// returns the empty list made in the constructor.
				if (_isDirty)
				{
					//Update cache
					CacheNeighbours();
				}

				return _neighbours;
			}
		}

		public IEnumerable<IRegion<T>> EdgeNeighbours
		{
			get
			{
				if (_isDirty)
				{
					//Update cache
					CacheNeighbours();
				}

				return _edgeNeighbours;
			}
		}

		public IEnumerable<IRegion<T>> DoorNeighbours
		{
			get
			{
				if (_isDirty)
				{
					//Update cache
					CacheNeighbours();
				}

				return _doorNeighbours;
			}
		}

		public void SetDirty()
		{
			// This only marks the cache stale and the rebuild waits for the next neighbour read,
			// so several changes cost one rebuild.
			_isDirty = true;
		}

		public List<BaseRegion<T>> BaseRegions => _baseRegions;

		// User assignable data
		public T Data => _data;
		public bool IsDisposed
		{
			get => _regionIsDisposed;
			set => _regionIsDisposed = value;
		}
		public bool IsDoorRegion => _door.Hash != Door.Invalid.Hash;

		public Region(int id, Vector2Int min, Vector2Int max, HashSet<Vector2Int> tiles,
			IRegionSystemHelper<T> helper, T data,
			List<BaseRegion<T>> baseRegions, HashSet<Door> doors, Door door)
		{
			_id = id;
			_min = min;
			_max = max;
			// Tiles are copied into an array, while doors and baseRegions keep the caller's
			// references.
			_tiles = tiles.ToArray();
			_helper = helper;
			_data = data;
			// Edges stay empty until SetEdges supplies a set.
			_edges = new HashSet<Edge>();
			_doors = doors;
			_door = door;
			_baseRegions = baseRegions;
			_neighbours = new List<IRegion<T>>();
			_edgeNeighbours = new List<IRegion<T>>();
			_doorNeighbours = new List<IRegion<T>>();
		}

		public void SetEdges(HashSet<Edge> edges)
		{
			_edges = edges;
		}

		private void CacheNeighbours()
		{
			_neighbours.Clear();
			_edgeNeighbours.Clear();
			_doorNeighbours.Clear();
			// The edge and door lists are replaced by fresh lists from the helper. The merged list
			// is then deduplicated through the Id-based equality below, so a region that is both
			// an edge and a door neighbour appears once.
			_edgeNeighbours = _helper.GetEdgeNeighbours(this).ToList();
			_doorNeighbours = _helper.GetDoorNeighbours(this).ToList();
			_neighbours.AddRange(_edgeNeighbours);
			_neighbours.AddRange(_doorNeighbours);
			_neighbours = _neighbours.Distinct().ToList();
			_isDirty = false;
		}

		public void Draw(ICartographyConverter converter, Color color, bool showNeighbours = false, bool showEdges = false)
		{
			using (ingame.WithLineWidth(3))
			{
	
				foreach (var tile in _tiles)
				{
					float3 point = converter.PointToWorld(tile.ToInt2());
					ingame.WirePlane(point, _planeNormal, _tileSize, color);
				}

				if (showNeighbours)
				{
					foreach (var neighbour in EdgeNeighbours)
					{
						// Neighbours are drawn with default flags, so the drawing stops one level
						// deep.
						neighbour.Draw(converter, Color.gray);
					}
					foreach (var neighbour in DoorNeighbours)
					{
						neighbour.Draw(converter, IsDoorRegion ? Color.gray : new Color(1f, 0.65f, 0));
					}

				}

				if (showEdges)
				{
					foreach (var edge in Edges)
					{
						foreach (var position in GetEdgePositions(edge))
						{
							float3 point = converter.PointToWorld(position.ToInt2());
							ingame.WirePlane(point, _planeNormal, _tileSize, Color.magenta);
						}
					}
				}
			}
		}

		private IEnumerable<Vector2Int> GetEdgePositions(Edge edge)
		{
			// The edge hash is decoded into a start tile, a direction and a length, which are then
			// expanded into tile positions.
			var data = RegionUtilities.ExtractEdgeData(edge.Hash);
			return data.Positions;
		}

		private bool Equals(Region<T> other)
		{
			return Id == other.Id;
		}

		public bool Equals(IRegion<T> other)
		{
			return Equals((object)other);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact runtime type must match, so another IRegion implementation never equals a
			// Region, even when the Id is the same.
			if (obj.GetType() != GetType()) return false;
			return Equals((Region<T>)obj);
		}

		public override int GetHashCode()
		{
			// Hashing on Id alone is consistent with the equality above.
			return Id;
		}
	}
}
