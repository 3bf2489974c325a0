/*
 * Gives read access to the cell layers of the map held by an IMapProvider and buffers every write
 * until Apply is called. Getters read the provider's current map on each call, while setters only
 * queue a ChangeSet for their layer. Apply writes the queued changes layer by layer, skips
 * positions outside the map, and, when redraw is set, reports the touched positions through
 * OnChanged and the elevation subset through OnElevationChanged. Per-cell colours live in an array
 * owned by this class and are rebuilt whenever the provider replaces its map.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;
using Object = System.Object;

namespace SongsOfConquest.Common.Map
{
    public class MapManager : IMapManager, IMap, IDisposable
    {
        /// <summary>
        /// Set to null by Dispose, after which Map falls back to a throwaway map.
        /// </summary>
        private IMapProvider _provider;

        public LevelType MapType
        {
            get
            {
                // Reads the provider directly, without the null fallback that Map uses, so this
                // throws after Dispose.
                return _provider.GetMap().Metadata.Type;
            }
        }
        
        /// <summary>
        /// Receives every position written by a redrawing Apply, once per layer changed, so a cell
        /// set in two layers appears twice.
        /// </summary>
        public Action<Vector2Int[]> OnChanged { get; set; }
        /// <summary>
        /// Raised only inside a redrawing Apply, right after OnChanged, and only for positions
        /// whose elevation was written.
        /// </summary>
        public Action<Vector2Int[]> OnElevationChanged { get; set; }

        /// <summary>
        /// One queue per layer. Entries stay here until Apply, and within a layer the last queued
        /// value for a cell wins because writes happen in queue order.
        /// </summary>
        private List<ChangeSet> _themeChanges = new List<ChangeSet>();
        private List<ChangeSet> _typeChanges = new List<ChangeSet>();
        private List<ChangeSet> _customTypeChanges = new List<ChangeSet>();
        private List<ChangeSet> _elevationChanges = new List<ChangeSet>();
        private List<ChangeSet> _decorationChanges = new List<ChangeSet>();
        private List<ChangeSet> _effectChanges = new List<ChangeSet>();
        private List<ChangeSet> _waterChanges = new List<ChangeSet>();
        private List<ChangeSet> _standaloneDecorationChanges = new List<ChangeSet>();
        private List<ChangeSet> _variationChanges = new List<ChangeSet>();
        private List<ChangeSet> _roadChanges = new List<ChangeSet>();
        private List<ChangeSet> _bridgeChanges = new List<ChangeSet>();

        private List<ColorChangeSet> _colorChanges = new List<ColorChangeSet>();

        /// <summary>
        /// Filled by Apply and emptied only when it raises OnChanged, so positions from
        /// non-redrawing Apply calls carry over to the next redrawing one.
        /// </summary>
        private List<Vector2Int> _changePositions = new List<Vector2Int>();
        private List<Vector2Int> _changedElevationPositions = new List<Vector2Int>();

        public MapManager(IMapProvider provider)
        {
            _provider = provider;
            // Removed again in Dispose so the provider stops calling into a disposed manager.
            _provider.OnMapReplaced += HandleMapReplaced;
        }

        public void Dispose()
        {
            _provider.OnMapReplaced -= HandleMapReplaced;
            _provider = null;
        }

        private void HandleMapReplaced()
        {
            // Colours live only here, not in the map, so they are reset to zero whenever the map
            // is replaced. Until the first replacement the array is null, and the first colour
            // call sizes it to the current map.
            _colors = new float3[Map.Metadata.Size.x * Map.Metadata.Size.y];
            for (int i = 0; i < _colors.Length; i++)
            {
                _colors[i] = float3.zero;
            }
        }

        private MapFormat Map
        {
            get
            {
                // After Dispose, each access builds a fresh 2x2 map, so nothing written through it
                // persists.
                if (_provider != null)
                {
                    return _provider.GetMap();
                }
                return new MapFormat(2, 2);
            }
        }

        public int Width
        {
            get { return Map.Metadata.Size.x; }
        }

        public int Height
        {
            get { return Map.Metadata.Size.y; }
        }

        public byte GetTheme(Vector2Int position)
        {
            // Array-backed getters like this do no bounds or null check, so an out-of-map position
            // or missing layer throws. Queued but unapplied values are not visible here.
            return Map.Contents.ThemesArray[Map.PointToIndex(position)];
        }

        public byte GetTheme(int index)
        {
            return Map.Contents.ThemesArray[index];
        }

        public void SetTheme(Vector2Int position, byte value)
        {
            // Only queues the change; GetTheme keeps returning the old value until Apply runs.
            _themeChanges.Add(new ChangeSet(position, value));
        }

        public byte GetType(Vector2Int position)
        {
            return Map.Contents.TypesArray[Map.PointToIndex(position)];
        }

        public byte GetType(int index)
        {
            return Map.Contents.TypesArray[index];
        }

        public void SetType(Vector2Int position, byte value)
        {
            _typeChanges.Add(new ChangeSet(position, value));
        }

        public byte GetCustomType(Vector2Int position)
        {
            return Map.Contents.CustomTypesArray[Map.PointToIndex(position)];
        }

        public byte GetCustomType(int index)
        {
            return Map.Contents.CustomTypesArray[index];
        }

        public void SetCustomType(Vector2Int position, byte value)
        {
            _customTypeChanges.Add(new ChangeSet(position, value));
        }

        public byte GetElevation(Vector2Int position)
        {
            return Map.Contents.ElevationsArray[Map.PointToIndex(position)];
        }

        public byte GetElevation(int index)
        {
            return Map.Contents.ElevationsArray[index];
        }

        public void SetElevation(Vector2Int position, byte value)
        {
            _elevationChanges.Add(new ChangeSet(position, value));
        }

        public byte GetDecoration(Vector2Int position)
        {
            return Map.Contents.DecorationsArray[Map.PointToIndex(position)];
        }

        public byte GetDecoration(int index)
        {
            return Map.Contents.DecorationsArray[index];
        }

        public void SetDecoration(Vector2Int position, byte value)
        {
            _decorationChanges.Add(new ChangeSet(position, value));
        }

        public byte GetEffect(Vector2Int position)
        {
            return GetEffect(Map.PointToIndex(position));
        }

        /// <summary>
        /// Unlike the theme, type, custom type, elevation, decoration, road and bridge getters,
        /// this returns 0 for a missing layer or an out-of-range index instead of throwing. The
        /// water, standalone decoration and variation getters behave the same way.
        /// </summary>
        public byte GetEffect(int index)
        {
            var contents = Map.Contents;
            if (contents.EffectsArray == null || index < 0 || index >= contents.EffectsArray.Length)
            {
                return 0;
            }

            return contents.EffectsArray[index];
        }

        public void SetEffect(Vector2Int position, byte value)
        {
            _effectChanges.Add(new ChangeSet(position, value));
        }

        public byte GetWater(Vector2Int position)
        {
            return GetWater(Map.PointToIndex(position));
        }

        public byte GetWater(int index)
        {
            var contents = Map.Contents;
            if (contents.WaterArray == null || index < 0 || index >= contents.WaterArray.Length)
            {
                return 0;
            }

            return contents.WaterArray[index];
        }

        public void SetWater(Vector2Int position, byte value)
        {
            _waterChanges.Add(new ChangeSet(position, value));
        }

        public byte GetStandaloneDecoration(Vector2Int position)
        {
            return GetStandaloneDecoration(Map.PointToIndex(position));
        }

        public byte GetStandaloneDecoration(int index)
        {
            var contents = Map.Contents;
            if (contents.StandaloneDecorationsArray == null || index < 0 ||
                index >= contents.StandaloneDecorationsArray.Length)
            {
                return 0;
            }

            return contents.StandaloneDecorationsArray[index];
        }

        public void SetStandaloneDecoration(Vector2Int position, byte value)
        {
            _standaloneDecorationChanges.Add(new ChangeSet(position, value));
        }

        public byte GetVariation(Vector2Int position)
        {
            return GetVariation(Map.PointToIndex(position));
        }

        public byte GetVariation(int index)
        {
            var contents = Map.Contents;
            if (contents.VariationsArray == null || index < 0 || index >= contents.VariationsArray.Length)
            {
                return 0;
            }

            return contents.VariationsArray[index];
        }

        public void SetVariation(Vector2Int position, byte value)
        {
            _variationChanges.Add(new ChangeSet(position, value));
        }

        /// <summary>
        /// Starts from the applied value rather than any queued one, so two calls before Apply both
        /// build on the same base and the later one wins when applied.
        /// </summary>
        public void AddToVariation(Vector2Int position, int valueToAdd)
        {
            var variation = GetVariation(position);
            var newVariation = variation + valueToAdd;
            // Clamps the sum to the byte range: 250 + 10 = 260 becomes 255, 3 + (-5) = -2 becomes
            // 0, and 3 + 4 stays 7.
            variation = (byte)(newVariation <= 255 ?
                                   newVariation >= 0 ? variation + valueToAdd : 0 : 255);
            SetVariation(position, variation);
        }

        public byte GetRoad(Vector2Int position)
        {
            return GetRoad(Map.PointToIndex(position));
        }

        public byte GetRoad(int index)
        {
            return Map.Contents.RoadsArray[index];
        }

        public void SetRoad(Vector2Int position, byte value)
        {
            _roadChanges.Add(new ChangeSet(position, value));
        }

        public byte GetBridge(Vector2Int position)
        {
            return GetBridge(Map.PointToIndex(position));
        }

        public byte GetBridge(int index)
        {
            // For maps older than 0.86.0, MapCompatibilityManager creates this array when it is
            // missing.
            return Map.Contents.BridgesArray[index];
        }

        public void SetBridge(Vector2Int position, byte value)
        {
            _bridgeChanges.Add(new ChangeSet(position, value));
        }

        /// <summary>
        /// Colours are not stored in MapFormat. The array is sized from the map at the time it is
        /// built and is indexed with the same PointToIndex as the map's layers.
        /// </summary>
        private float3[] _colors;
        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        private int _currentColorIndex;

        public float3 GetColor(Vector2Int position)
        {
            // Builds the array lazily for a manager that has not yet seen a map replacement.
            if (_colors == null)
            {
                HandleMapReplaced();
            }
            return _colors[Map.PointToIndex(position)];
        }

        public float3 GetColor(int index)
        {
            if (_colors == null)
            {
                HandleMapReplaced();
            }
            return _colors[index];
        }

        public void SetColor(Vector2Int position, float3 color)
        {
            _colorChanges.Add(new ColorChangeSet(position, color));
        }

        public int GetColorIndex()
        {
            return _currentColorIndex;
        }

        public void SetColorIndex(int color)
        {
            _currentColorIndex = color;
        }

        /// <summary>
        /// Writes each layer's queue in a fixed order: theme, type, custom type, elevation,
        /// decoration, effect, water, standalone decoration, variation, road, bridge and colour.
        /// Setters never check bounds, so every write is guarded by IsPointWithinMap, and
        /// out-of-map changes are dropped. With redraw false the data is still written, but
        /// notification is held back.
        /// </summary>
        public void Apply(bool redraw = true)
        {
            for (int i = 0; i < _themeChanges.Count; i++)
            {
                ChangeSet change = _themeChanges[i];
                // Map is re-fetched from the provider on every access; each one returns the
                // provider's current map.
                if (Map.IsPointWithinMap(change.position))
                {
                    Map.Contents.ThemesArray[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _themeChanges.Clear();

            for (int i = 0; i < _typeChanges.Count; i++)
            {
                ChangeSet change = _typeChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    Map.Contents.TypesArray[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _typeChanges.Clear();

            for (int i = 0; i < _customTypeChanges.Count; i++)
            {
                ChangeSet change = _customTypeChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    int index = Map.PointToIndex(change.position);
                    Map.Contents.CustomTypesArray[index] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _customTypeChanges.Clear();

            for (int i = 0; i < _elevationChanges.Count; i++)
            {
                var change = _elevationChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    Map.Contents.ElevationsArray[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                    _changedElevationPositions.Add(change.position);
                }
            }
            _elevationChanges.Clear();

            for (int i = 0; i < _decorationChanges.Count; i++)
            {
                var change = _decorationChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    Map.Contents.DecorationsArray[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _decorationChanges.Clear();

            // Optional layers are written only when the array exists and is non-empty. Otherwise
            // the queued changes are discarded by the Clear after the block.
            if (_effectChanges.Count > 0 && Map.Contents.EffectsArray != null && Map.Contents.EffectsArray.Length > 0)
            {
                for (int i = 0; i < _effectChanges.Count; i++)
                {
                    var change = _effectChanges[i];
                    if (Map.IsPointWithinMap(change.position))
                    {
                        Map.Contents.EffectsArray[Map.PointToIndex(change.position)] = change.value;
                        _changePositions.Add(change.position);
                    }
                }
            }
            _effectChanges.Clear();

            if (_waterChanges.Count > 0 && Map.Contents.WaterArray != null && Map.Contents.WaterArray.Length > 0)
            {
                for (int i = 0; i < _waterChanges.Count; i++)
                {
                    var change = _waterChanges[i];
                    if (Map.IsPointWithinMap(change.position))
                    {
                        Map.Contents.WaterArray[Map.PointToIndex(change.position)] = change.value;
                        _changePositions.Add(change.position);
                    }
                }
            }
            _waterChanges.Clear();

            if (_standaloneDecorationChanges.Count > 0 && Map.Contents.StandaloneDecorationsArray != null &&
                Map.Contents.StandaloneDecorationsArray.Length > 0)
            {
                for (int i = 0; i < _standaloneDecorationChanges.Count; i++)
                {
                    var change = _standaloneDecorationChanges[i];
                    if (Map.IsPointWithinMap(change.position))
                    {
                        Map.Contents.StandaloneDecorationsArray[Map.PointToIndex(change.position)] = change.value;
                        _changePositions.Add(change.position);
                    }
                }
            }
            _standaloneDecorationChanges.Clear();

            if (_variationChanges.Count > 0 && Map.Contents.VariationsArray != null && Map.Contents.VariationsArray.Length > 0)
            {
                for (int i = 0; i < _variationChanges.Count; i++)
                {
                    ChangeSet change = _variationChanges[i];
                    if (Map.IsPointWithinMap(change.position))
                    {
                        Map.Contents.VariationsArray[Map.PointToIndex(change.position)] = change.value;
                        _changePositions.Add(change.position);
                    }
                }

                _variationChanges.Clear();
            }

            for (int i = 0; i < _roadChanges.Count; i++)
            {
                var change = _roadChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    Map.Contents.RoadsArray[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _roadChanges.Clear();

            for (int i = 0; i < _bridgeChanges.Count; i++)
            {
                var change = _bridgeChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    Map.Contents.BridgesArray[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _bridgeChanges.Clear();

            for (int i = 0; i < _colorChanges.Count; i++)
            {
                var change = _colorChanges[i];
                if (Map.IsPointWithinMap(change.position))
                {
                    // Also builds the colour array lazily, so colours can be applied before any
                    // map replacement.
                    if (_colors == null)
                    {
                        HandleMapReplaced();
                    }
                    // Colour writes go to this class's array, not into the map.
                    _colors[Map.PointToIndex(change.position)] = change.value;
                    _changePositions.Add(change.position);
                }
            }
            _colorChanges.Clear();

            // Both position lists are emptied only here, so skipping redraw keeps them for the
            // next redrawing Apply. They are cleared even when no handler is attached.
            if (redraw && _changePositions.Count > 0)
            {
                OnChanged?.Invoke(_changePositions.ToArray());
                _changePositions.Clear();

                if (_changedElevationPositions.Count > 0)
                {
                    OnElevationChanged?.Invoke(_changedElevationPositions.ToArray());
                    _changedElevationPositions.Clear();
                }
            }
        }

        public int2 GetSeedOffset()
        {
            // Converts the stored seed offset to an int2.
            return Map.Metadata.SeedOffset.ToInt2();
        }

        /// <summary>
        /// One queued byte write for a single layer at a map position.
        /// </summary>
        private struct ChangeSet
        {
            public Vector2Int position;
            public byte value;

            public ChangeSet(Vector2Int position, byte value)
            {
                this.position = position;
                this.value = value;
            }
        }

        /// <summary>
        /// One queued colour write; colours are float3 rather than byte.
        /// </summary>
        private struct ColorChangeSet
        {
            public Vector2Int position;
            public Unity.Mathematics.float3 value;

            public ColorChangeSet(Vector2Int position, float3 value)
            {
                this.position = position;
                this.value = value;
            }
        }
    }
}
