/*
 * Records which map tiles one team has explored as a flat byte array with one byte per tile,
 * indexed row by row as y * width + x. An explored tile holds KNOWN_BIT and an unexplored one
 * holds 0. Explore and Unexplore mark either a single tile or a filled circle of tiles. Before
 * Unity serializes the object, the array is packed into a compressed Base64 string, and after
 * loading it is unpacked again. Raw bytes found in the older array field are moved into the live
 * array the first time ExploredTiles is read.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class MapExploration : IMapExploration, ISerializationCallbackReceiver
    {
        /// <summary>
        /// The stored value is compared for equality, not tested as a bit, so any nonzero value
        /// other than 128 counts as unexplored.
        /// </summary>
        private const byte KNOWN_BIT = 128;

        [SerializeField]
        private int _teamId;
        [SerializeField]
        [Obsolete("Use ExploredTiles property")]
        private byte[] _exploredTiles;
        [SerializeField]
        private Vector2Int _mapSize;
        [SerializeField]
        private string _serializedExploredTilesArray;

        /// <summary>
        /// The working array, which is not serialized directly. It is filled by the constructor, by
        /// the setter or by OnAfterDeserialize.
        /// </summary>
        private byte[] _exploredTileBytes;

        public int TeamId => _teamId;

        public byte[] ExploredTiles
        {
            get
            {
#pragma warning disable 612, 618
                // Moves any raw bytes from the legacy field into the live array and then nulls the
                // legacy field, so the move happens only once.
                if (_exploredTiles != null && _exploredTiles.Length > 0)
                {
                    _exploredTileBytes = _exploredTiles;
                    _exploredTiles = null;
                }
#pragma warning restore 612, 618
                return _exploredTileBytes;
            }

            set
            {
                // Clearing the legacy field here stops a later read from overwriting the array
                // just assigned.
                _exploredTileBytes = value;
#pragma warning disable 612, 618
                _exploredTiles = null;
#pragma warning restore 612, 618
            }
        }

        public MapExploration(int teamId, Vector2Int mapSize)
        {
            _teamId = teamId;
            // Allocates width * height tiles, all 0, so a new team starts with nothing explored.
            ExploredTiles = new byte[mapSize.x * mapSize.y];
            _mapSize = mapSize;
        }

        public bool IsExplored(Vector2Int point) => ExploredTiles[GetIndex(point.x, point.y)] == KNOWN_BIT;

        public IEnumerable<Vector2Int> Explore(Vector2Int point, int radius)
        {
            // With a radius of 1 or less, only the centre tile is marked, and it is returned even
            // if it was already explored. The circle path returns only tiles whose value changed.
            if (radius > 1)
            {
                // For radius 2 at (5,5), the tiles with dx² + dy² ≤ 4 are marked: the centre, four
                // at distance 1, four diagonals and four at distance 2, which is 13 tiles when
                // none are clipped.
                DrawCircle(point, radius, KNOWN_BIT, out var affectedPoints);
                return affectedPoints;
            }
            ExploredTiles[GetIndex(point.x, point.y)] = KNOWN_BIT;
            return new[] { point };
        }

        public void ExploreAll()
        {
            for (int i = 0; i < _mapSize.y; i++)
            {
                for (int j = 0; j < _mapSize.x; j++)
                {
                    ExploredTiles[GetIndex(j, i)] = KNOWN_BIT;
                }
            }
        }
        
        public void Unexplore(Vector2Int point, int radius)
        {
            if (radius > 1)
            {
                // Uses the same circle as Explore but writes 0, and the list of changed tiles is
                // thrown away.
                DrawCircle(point, radius, 0, out _);
                return;
            }
            ExploredTiles[GetIndex(point.x, point.y)] = 0;
        }

        private void DrawCircle(Vector2Int point, int radius, byte value, out ICollection<Vector2Int> affectedPoints)
        {
            affectedPoints = new List<Vector2Int>();
            // The row range is clamped to the map, so a circle near an edge is cut off instead of
            // reaching outside the array.
            int minY = Math.Max(0, point.y - radius);
            int maxY = Math.Min(_mapSize.y - 1, point.y + radius);
            int radiusSquared = radius * radius;
            for (int i = minY; i <= maxY; i++)
            {
                int minX = Math.Max(0, point.x - radius);
                int maxX = Math.Min(_mapSize.x - 1, point.x + radius);
                for (int j = minX; j <= maxX; j++)
                {
                    if ((j - point.x) * (j - point.x) + (i - point.y) * (i - point.y) > radiusSquared)
                    {
                        continue;
                    }
                    int index = GetIndex(j, i);
                    // Tiles that already hold the target value are skipped, so affectedPoints
                    // lists only real changes.
                    if (ExploredTiles[index] == value)
                    {
                        continue;
                    }
                    ExploredTiles[index] = value;
                    affectedPoints.Add(new Vector2Int(j, i));
                }
            }
        }

        /// <summary>
        /// Scans every tile in index order, so points come back sorted by row and then by column.
        /// </summary>
        public List<Vector2Int> GetExploredPointsAsList()
        {
            List<Vector2Int> result = new List<Vector2Int>();
            for (int i = 0; i < ExploredTiles.Length; i++)
            {
                if (ExploredTiles[i] != KNOWN_BIT)
                {
                    continue;
                }
                result.Add(GetPoint(i));
            }

            return result;
        }

        private int GetIndex(int x, int y) => y * _mapSize.x + x;
        /// <summary>
        /// The inverse of GetIndex. With a width of 10, index 23 gives (3, 2).
        /// </summary>
        private Vector2Int GetPoint(int index)
        {
            int y = index / _mapSize.x;
            return new Vector2Int(index % _mapSize.x, y);
        }

        public void OnBeforeSerialize()
        {
            // The packed string is the form written out. The live array itself has no
            // SerializeField.
            _serializedExploredTilesArray = ByteExtensions.PackAndCompressToBase64(ExploredTiles);
        }

        public void OnAfterDeserialize()
        {
            // An empty string leaves the arrays untouched, so bytes restored into the legacy field
            // are still moved over on the next read of ExploredTiles.
            if (!string.IsNullOrEmpty(_serializedExploredTilesArray))
            {
                ExploredTiles = ByteExtensions.UnpackAndDecompressFromBase64(_serializedExploredTilesArray);
            }
        }
    }
}
