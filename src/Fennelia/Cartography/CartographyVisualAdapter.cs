/*
 * Extends the map adapter with rendering brush lookups and minimap data, all read from the visual
 * manifest. For each map layer it returns the tile, chunk and world brushes for a given cell
 * value. Several lookups turn zero values or null arrays into empty arrays. Minimap members
 * forward to an internal CartographyMinimapProvider, which is built from the same manifest and map
 * provider.
 */
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using Fennelia.Grid;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    public class CartographyVisualAdapter : CartographyAdapter, ICartographyVisualProvider, ICartographyProvider, IMinimapGeneratorProvider
    {
        private readonly ICartographyVisualManifest _manifest;
        private CartographyMinimapProvider _minimapProvider;
        /// <summary>
        /// Shared empty arrays returned for cells without water.
        /// </summary>
        private static TileBrush[] _noTileBrushes = System.Array.Empty<TileBrush>();
        private static ChunkBrush[] _noChunkBrushes = System.Array.Empty<ChunkBrush>();
        private static WorldBrush[] _noWorldBrushes = System.Array.Empty<WorldBrush>(); 

        public CartographyVisualAdapter(ICartographyVisualManifest manifest, IMapManager map, IMapProvider provider, IMapEntityMapCache cache) : base(map, provider, cache)
        {
            _manifest = manifest;
            // The minimap provider shares this adapter's manifest and map provider, so its tiles
            // read the same map.
            _minimapProvider = new CartographyMinimapProvider(manifest, provider);
        }

        /// <summary>
        /// Fixed count of terrain types per theme; the terrain texture array likewise reserves 6
        /// type slots per theme.
        /// </summary>
        public int TypesPerThemeCount => 6;
        
        public TileBrush[] GetTypeTileBrushes(byte theme, byte type) => GetThemeType(theme, type).TileBrushes ?? System.Array.Empty<TileBrush>();
        /// <summary>
        /// Custom type values are 1-based, so value 1 reads CustomTypes[0]. Unlike theme types, a
        /// null array is returned unchanged.
        /// </summary>
        public TileBrush[] GetCustomTypeTileBrushes(byte customType) => _manifest.CustomTypes[customType-1].TileBrushes;

        public ChunkBrush[] GetTypeChunkBrushes(byte theme, byte type) => GetThemeType(theme, type).ChunkBrushes ?? System.Array.Empty<ChunkBrush>();
        public WorldBrush[] GetTypeWorldBrushes(byte theme, byte type) => GetThemeType(theme, type).WorldBrushes ?? System.Array.Empty<WorldBrush>();

        private ITypeVisualManifest GetThemeType(byte theme, byte type) => _manifest.GetTheme(theme).GetType(type);
        
        /// <summary>
        /// Decoration 0 means none. The type argument is not used, because decorations are looked
        /// up by theme only.
        /// </summary>
        public TileBrush[] GetDecorationTileBrushes(byte theme, byte type, byte decoration) => 
            decoration == 0 ? System.Array.Empty<TileBrush>() : GetDecorationManifest(theme, decoration).TileBrushes ?? System.Array.Empty<TileBrush>();
        public ChunkBrush[] GetDecorationChunkBrushes(byte theme, byte type, byte decoration)
            => decoration == 0 ? System.Array.Empty<ChunkBrush>() : GetDecorationManifest(theme, decoration).ChunkBrushes ?? System.Array.Empty<ChunkBrush>();
        public WorldBrush[] GetDecorationWorldBrushes(byte theme, byte type, byte decoration)
            => decoration == 0 ? System.Array.Empty<WorldBrush>() : GetDecorationManifest(theme, decoration).WorldBrushes ?? System.Array.Empty<WorldBrush>();

        /// <summary>
        /// With CartographyManifest as the manifest, effect and bridge values go through its
        /// 1-based clamped lookup, so value 0 yields the empty "none" set.
        /// </summary>
        public TileBrush[] GetEffectTileBrushes(byte effect) => _manifest.GetEffectBrush(effect).tileBrushes;
        public TileBrush[] GetBridgeTileBrushes(byte bridge) => _manifest.GetBridgeBrush(bridge).tileBrushes;
        public ChunkBrush[] GetEffectChunkBrushes(byte effect) => _manifest.GetEffectBrush(effect).chunkBrushes;
        public WorldBrush[] GetEffectWorldBrushes(byte effect) => _manifest.GetEffectBrush(effect).worldBrushes;
        
        /// <summary>
        /// Any nonzero water value selects the theme's single water brush set; the value itself
        /// does not choose between brushes.
        /// </summary>
        public TileBrush[] GetWaterTileBrushes(byte theme, byte water)
        {
            if(water <= 0) return _noTileBrushes;
            return _manifest.GetTheme(theme).Water.Brushes.tileBrushes;
        }

        public ChunkBrush[] GetWaterChunkBrushes(byte theme, byte water)
        {
            if(water <= 0) return _noChunkBrushes;
            return _manifest.GetTheme(theme).Water.Brushes.chunkBrushes;
        }

        public WorldBrush[] GetWaterWorldBrushes(byte theme, byte water)
        {
            if(water <= 0) return _noWorldBrushes;
            return _manifest.GetTheme(theme).Water.Brushes.worldBrushes;
        }

        public TileBrush[] GetStandaloneDecorationTileBrushes(byte decoration) => _manifest.GetStandaloneDecorationBrush(decoration).tileBrushes;
        public ChunkBrush[] GetStandaloneDecorationChunkBrushes(byte decoration) => _manifest.GetStandaloneDecorationBrush(decoration).chunkBrushes;
        public WorldBrush[] GetStandaloneDecorationWorldBrushes(byte decoration) => _manifest.GetStandaloneDecorationBrush(decoration).worldBrushes;
        
        /// <summary>
        /// Permanent brushes do not depend on any cell value.
        /// </summary>
        public ChunkBrush[] GetPermanentChunkBrushes() => _manifest.GetPermanentChunkBrushes();
        public WorldBrush[] GetPermanentWorldBrushes() => _manifest.GetPermanentWorldBrushes();
        
        public ChunkBrush[] GetCustomTypeChunkBrushes(byte customType) => _manifest.CustomTypes[customType - 1].ChunkBrushes;
        public WorldBrush[] GetCustomTypeWorldBrushes(byte customType) => _manifest.CustomTypes[customType - 1].WorldBrushes;
        
        /// <summary>
        /// Theme-wide brushes, with null arrays replaced by empty ones.
        /// </summary>
        public ChunkBrush[] GetThemeChunkBrushes(byte theme) => _manifest.GetTheme(theme).ChunkBrushes ?? System.Array.Empty<ChunkBrush>();
        public WorldBrush[] GetThemeWorldBrushes(byte theme) => _manifest.GetTheme(theme).WorldBrushes ?? System.Array.Empty<WorldBrush>();

        private IDecorationVisualManifest GetDecorationManifest(byte theme, byte decoration) => _manifest.GetTheme(theme).GetDecoration(decoration);

        // -- minimap --

        public int themeCount => _minimapProvider.themeCount;
        public int maxThemeCount => _manifest.maxThemeCount;
        public Texture2D GetThemeTexture(int theme) => _minimapProvider.GetThemeTexture(theme);
        /// <summary>
        /// Delegates to the minimap provider, which fetches the map on each call.
        /// </summary>
        public MinimapTile GetTile(int2 point) => _minimapProvider.GetTile(point);
        
        public int customTypeCount => _minimapProvider.customTypeCount;
        public Color GetCustomTypeColor(int index) => _minimapProvider.GetCustomTypeColor(index);
    }
}
