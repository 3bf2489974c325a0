/*
 * Tracks which square chunks of the provider's map need rebuilding. When Render runs, it recounts
 * the tile brushes the provider returns for each tile in those chunks and then recomputes map-wide
 * statistics. The Update overloads only mark chunks: either the whole map or the chunks holding
 * given points. The ForceUpdate methods mark squares around a point or along a line, call Render
 * at once and then invoke the callback. The reload and reinitialise methods change a counter or
 * clear the brush counts and then mark the whole map, so the work happens on the next Render.
 * GenerateMinimap reads the provider directly and does not depend on the chunk state.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography.Rendering
{
    /// <summary>
    /// Rebuilds the chunks of the visual map that changed and keeps tile statistics; nothing is drawn.
    /// </summary>
    public class CartographyRenderer : ICartographyRenderer
    {
        /// <summary>
        /// Decoration codes 0 to 11 are counted in the statistics; higher codes are skipped.
        /// </summary>
        private const int DecorationKinds = 12;

        private readonly CartographySettings _settings;
        private readonly ICartographyVisualProvider _provider;
        private readonly ICartographyConverter _converter;
        private readonly ICartographyConverter _visualConverter;
        private readonly bool _isBackground;
        private readonly int _chunkSize;

        private readonly HashSet<int2> _dirtyChunks = new HashSet<int2>();
        private readonly Dictionary<int2, int> _brushCounts = new Dictionary<int2, int>();
        private bool _disposed;

        public CartographyRenderer(CartographySettings settings, ICartographyVisualProvider provider, ICartographyConverter converter,
                                   ICartographyConverter visualConverter, bool isBackground)
        {
            _settings = settings;
            _provider = provider;
            _converter = converter;
            _visualConverter = visualConverter;
            _isBackground = isBackground;
            // Read once; every chunk coordinate below is a point divided by this size.
            _chunkSize = CartographyConstants.DefaultChunkSize;
            Statistics = new ChunkStatistics();
        }

        /// <summary>
        /// Replaced by a new object after each Render that rebuilt chunks; it starts empty.
        /// </summary>
        public ChunkStatistics Statistics { get; private set; }

        public int GeneratorReloadCount { get; private set; }

        public int TextureArrayReloadCount { get; private set; }

        public void Render()
        {
            // Returning here leaves Statistics untouched, so the full-map statistics pass runs
            // only after a rebuild.
            if (_disposed || _dirtyChunks.Count == 0)
            {
                return;
            }

            foreach (var chunk in _dirtyChunks)
            {
                RebuildChunk(chunk);
            }

            _dirtyChunks.Clear();
            Statistics = CalculateStatistics();
        }

        public void Update()
        {
            // Ceiling division keeps a partial last chunk: a width of 40 with a chunk size of 16
            // gives (40 + 15) / 16 = 3 chunks.
            var chunksX = (_provider.Width + _chunkSize - 1) / _chunkSize;
            var chunksY = (_provider.Height + _chunkSize - 1) / _chunkSize;
            for (var y = 0; y < chunksY; y++)
            {
                for (var x = 0; x < chunksX; x++)
                {
                    _dirtyChunks.Add(new int2(x, y));
                }
            }
        }

        /// <summary>
        /// The points are taken as provider coordinates with no Offset added; points outside the
        /// map are dropped by MarkDirty.
        /// </summary>
        public void Update(int2[] positions)
        {
            if (positions == null)
            {
                return;
            }

            foreach (var position in positions)
            {
                MarkDirty(position);
            }
        }

        public void ForceUpdate(Action onComplete)
        {
            Update();
            Render();
            onComplete?.Invoke();
        }

        public void ForceUpdate(int2 point, int radius, Action onComplete)
        {
            // Marks a square with a side of 2 * radius + 1. A radius of 0 marks only the point's
            // own chunk, and a negative radius marks nothing.
            for (var y = point.y - radius; y <= point.y + radius; y++)
            {
                for (var x = point.x - radius; x <= point.x + radius; x++)
                {
                    // Offset turns a map point into the provider's coordinates before the bounds
                    // check.
                    MarkDirty(new int2(x, y) + _converter.Offset);
                }
            }

            Render();
            onComplete?.Invoke();
        }

        public void ForceUpdateBetween(int2 start, int2 end, int radius, Action onComplete)
        {
            // Each point on the line gets its own square; overlapping squares add the same chunks
            // again, and the set keeps one copy.
            foreach (var point in _converter.PointsInLine(start, end))
            {
                for (var y = point.y - radius; y <= point.y + radius; y++)
                {
                    for (var x = point.x - radius; x <= point.x + radius; x++)
                    {
                        MarkDirty(new int2(x, y) + _converter.Offset);
                    }
                }
            }

            Render();
            onComplete?.Invoke();
        }

        /// <summary>
        /// Texture arrays live on the settings; the map is rebuilt so every chunk picks them up.
        /// </summary>
        public void ReloadTextureArrays()
        {
            TextureArrayReloadCount++;
            Update();
        }

        public void ReinitializeBrushes()
        {
            // Counts are rebuilt only on the next Render, because Update just marks chunks.
            _brushCounts.Clear();
            Update();
        }

        public void ReloadGenerators()
        {
            GeneratorReloadCount++;
            Update();
        }

        /// <summary>
        /// One pixel per tile of the playable area, coloured by ground type; blocked tiles are dark
        /// and custom types use their own colour.
        /// </summary>
        public Texture2D GenerateMinimap()
        {
            // The texture is sized by the converter's WorldSize, while the colours are read from
            // the provider at the point plus Offset. An empty size returns null.
            var size = _converter.WorldSize;
            if (size.x <= 0 || size.y <= 0)
            {
                return null;
            }

            var texture = new Texture2D(size.x, size.y);
            for (var y = 0; y < size.y; y++)
            {
                for (var x = 0; x < size.x; x++)
                {
                    var p = new int2(x, y) + _converter.Offset;
                    texture.SetPixel(x, y, GetMinimapColor(p));
                }
            }

            // Uploads the SetPixel changes; the texture would show none of them without this call.
            texture.Apply();
            return texture;
        }

        public void Dispose()
        {
            // After this Render returns at once; Update can still mark chunks, but they are never
            // rebuilt.
            _disposed = true;
            _dirtyChunks.Clear();
            _brushCounts.Clear();
        }

        private Color GetMinimapColor(int2 p)
        {
            if (!Contains(p))
            {
                return Color.black;
            }

            var customType = _provider.GetCustomType(p);
            // Custom type codes are one-based: 0 means none, and code c uses colour c - 1. For
            // example, code 3 with customTypeCount 2 gives index 2, which is not below 2, so the
            // tile falls through to the ground colours.
            if (customType > 0 && _provider is IMinimapGeneratorProvider minimap && customType - 1 < minimap.customTypeCount)
            {
                return minimap.GetCustomTypeColor(customType - 1);
            }

            // Water of any kind and type 0 share one colour.
            if (_provider.GetWater(p) > 0 || _provider.GetType(p) == 0)
            {
                return new Color(0.18f, 0.33f, 0.55f, 1f);
            }

            // Types 1 to 4 have fixed colours; every other type is grey.
            switch (_provider.GetType(p))
            {
                case 1: return new Color(0.78f, 0.69f, 0.45f, 1f);
                case 2: return new Color(0.62f, 0.62f, 0.36f, 1f);
                case 3: return new Color(0.36f, 0.55f, 0.27f, 1f);
                case 4: return new Color(0.25f, 0.45f, 0.3f, 1f);
                default: return new Color(0.5f, 0.5f, 0.5f, 1f);
            }
        }

        private void MarkDirty(int2 visualPoint)
        {
            if (!Contains(visualPoint))
            {
                return;
            }

            // Integer division: point (35, 5) with a chunk size of 16 lands in chunk (2, 0).
            // Contains has already rejected negatives, so truncation never folds -1 into chunk 0.
            _dirtyChunks.Add(new int2(visualPoint.x / _chunkSize, visualPoint.y / _chunkSize));
        }

        private bool Contains(int2 p) => p.x >= 0 && p.y >= 0 && p.x < _provider.Width && p.y < _provider.Height;

        private void RebuildChunk(int2 chunk)
        {
            var startX = chunk.x * _chunkSize;
            var startY = chunk.y * _chunkSize;
            // Min clips the last partial chunk at the map's right and top edges.
            for (var y = startY; y < Math.Min(startY + _chunkSize, _provider.Height); y++)
            {
                for (var x = startX; x < Math.Min(startX + _chunkSize, _provider.Width); x++)
                {
                    var p = new int2(x, y);
                    // Row-major index, matching the provider's index-based accessors.
                    var index = y * _provider.Width + x;
                    // Tiles that disallow brushes lose their stored count instead of keeping an
                    // old one.
                    if (!_provider.GetAllowBrushes(index))
                    {
                        _brushCounts.Remove(p);
                        continue;
                    }

                    _brushCounts[p] = CountBrushes(p);
                }
            }
        }

        private int CountBrushes(int2 p)
        {
            var theme = _provider.GetTheme(p);
            var type = _provider.GetType(p);
            var decoration = _provider.GetDecoration(p);
            var customType = _provider.GetCustomType(p);

            // A custom type replaces the theme and type brushes, and the other layers add on top.
            // Null brush arrays count as zero through Length.
            var count = Length(customType > 0 ? _provider.GetCustomTypeTileBrushes(customType) : _provider.GetTypeTileBrushes(theme, type));
            count += Length(_provider.GetDecorationTileBrushes(theme, type, decoration));
            count += Length(_provider.GetEffectTileBrushes(_provider.GetEffect(p)));
            count += Length(_provider.GetWaterTileBrushes(theme, _provider.GetWater(p)));
            count += Length(_provider.GetStandaloneDecorationTileBrushes(_provider.GetStandaloneDecoration(p)));
            count += Length(_provider.GetBridgeTileBrushes(_provider.GetBridge(p)));
            return count;
        }

        private static int Length(Array array) => array?.Length ?? 0;

        private ChunkStatistics CalculateStatistics()
        {
            // At least one type row, so the array keeps a row even when the provider reports zero
            // types.
            var types = Math.Max(1, _provider.TypesPerThemeCount);
            var maxTheme = 0;
            var maxCustom = 0;
            // First pass: it finds the largest theme and custom codes to size the arrays. For
            // example, a largest theme of 2 gives 3 columns.
            for (var i = 0; i < _provider.Width * _provider.Height; i++)
            {
                maxTheme = Math.Max(maxTheme, _provider.GetTheme(i));
                maxCustom = Math.Max(maxCustom, _provider.GetCustomType(i));
            }

            var statistics = new ChunkStatistics
            {
                TypeCounts = new int[types, maxTheme + 1],
                DecorationCounts = new int[DecorationKinds, maxTheme + 1],
                CustomTypeCounts = new int[maxCustom + 1]
            };

            for (var y = 0; y < _provider.Height; y++)
            {
                for (var x = 0; x < _provider.Width; x++)
                {
                    var p = new int2(x, y);
                    // With no visual converter every tile is counted; otherwise tiles that fail
                    // IsWithinMap are skipped.
                    if (_visualConverter != null && !_visualConverter.IsWithinMap(p))
                    {
                        continue;
                    }

                    var index = y * _provider.Width + x;
                    var theme = _provider.GetTheme(index);
                    // Water tiles are counted as type 0 whatever their ground type.
                    var type = _provider.GetWater(index) > 0 ? 0 : _provider.GetType(index);
                    var decoration = _provider.GetDecoration(index);

                    statistics.TileCount++;
                    // Types at or above TypesPerThemeCount are left out of TypeCounts but still
                    // add to TileCount.
                    if (type < types)
                    {
                        statistics.TypeCounts[type, theme]++;
                    }

                    if (decoration < DecorationKinds)
                    {
                        statistics.DecorationCounts[decoration, theme]++;
                    }

                    // No range check is needed, because the first pass sized this array from the
                    // largest custom code.
                    statistics.CustomTypeCounts[_provider.GetCustomType(index)]++;
                }
            }

            return statistics;
        }
    }
}
