/*
 * Stores grid overlay entries per battle cell and serves them to the grid renderer one cell at a
 * time. A caller clears the map and then calls Set with one or more point sets and terrain
 * settings. Each Set turns the cells into world positions through the converter, records or
 * overwrites their entries, and then raises OnPositionChanged. Refresh raises OnReload so
 * listeners can rebuild. A cell that was never set returns a shared entry of type None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Grid;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public class BattleGridProvider : ICartographyGridProvider, IGridTerrainRenderer
    {
        private readonly ICartographyConverter _converter;

        public Action OnReload { get; set; }
        public Action<int2[]> OnPositionChanged { get; set; }

        /// <summary>
        /// This one entry is shared by every lookup of a cell that has not been set.
        /// </summary>
        private static readonly GridEntry _noGrid = new GridEntry
        {
            material = null,
            point = new GridPoint
            {
                Type = GridType.None
            }
        };

        private readonly Dictionary<int2, GridEntry> _points = new Dictionary<int2, GridEntry>();

        public BattleGridProvider(ICartographyConverter converter)
        {
            _converter = converter;
        }

        public GridEntry GetGrid(int2 point)
        {
            if (!_points.ContainsKey(point))
            {
                return _noGrid;
            }

            return _points[point];
        }

        public void Clear()
        {
            _points.Clear();
        }

        public void Set(int2 origin, int2[] points, GridTerrainSettings settings)
        {
            Set(origin, points, settings, settings.color);
        }

        public void Set(int2 origin, int2[] points, GridTerrainSettings settings, Color color)
        {
            // Disabled settings return before any entry changes and before OnPositionChanged
            // fires.
            if (!settings.enabled)
            {
                return;
            }
            
            // The caller's color is used only when the settings allow an override. Otherwise
            // settings.color is used, so the four-argument overload acts like the three-argument
            // one.
            color = settings.allowColorOverride ? color : settings.color;
            // The origin is converted once and stored as WorldOrigin in each entry written by this
            // call.
            var worldOrigin = _converter.PointToWorld(origin);
            foreach (var point in points)
            {
                if (!CanDraw(points, point, settings.fillType))
                {
                    continue;
                }

                Set(worldOrigin, point, settings.type, settings.blend, color, settings.scale,
                    settings.secondaryScale, settings.alphaModifier, settings.groundOffset, settings.material);
            }
            
            // Listeners receive the full input array, including cells that CanDraw skipped.
            OnPositionChanged?.SafeInvoke(points);
        }

        public void Refresh()
        {
            OnReload?.Invoke();
        }

        private void Set(float3 worldOrigin, int2 point, GridType type, GridBlend blend, Color color, float scale, float secondaryScale, float alphaModifier, float groundOffset, Material material)
        {
            var data = new GridEntry
            {
                material = material,
                point = new GridPoint
                {
                    Type = type,
                    Blend = blend,
                    Color = color,
                    WorldPosition = _converter.PointToWorld(point),
                    WorldOrigin = worldOrigin,
                    scale = scale,
                    secondaryScale = secondaryScale,
                    alphaModifier = alphaModifier,
                    groundOffset = groundOffset
                }
            };

            // A later Set on the same cell replaces the entry, so the last call wins.
            if (_points.ContainsKey(point))
            {
                _points[point] = data;
            }
            else
            {
                _points.Add(point, data);
            }
        }

        /// <summary>
        /// Filled draws every cell. Any other fill type draws a cell only if at least one of its
        /// neighbours is outside the set. In a solid block of cells, the inner cells have every
        /// neighbour in the set, so only the border is drawn.
        /// </summary>
        private bool CanDraw(int2[] points, int2 point, GridTerrainType type)
        {
            if (type == GridTerrainType.Filled)
            {
                return true;
            }

            var neighbours = _converter.NeighbouringPoints(point);
            for (var i = 0; i < neighbours.Length; i++)
            {
                var n = neighbours[i];
                // Neighbours equal to (0,0) are skipped and never make a cell drawable.
                if (math.all(n == int2.zero))
                {
                    continue;
                }

                // Contains scans the whole array, so the cost grows with the number of points
                // times the number of neighbours.
                if (!points.Contains(n))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
