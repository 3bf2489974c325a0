/*
 * ScriptableObject asset holding the cartography configuration; it serves both the data and visual
 * manifest interfaces from the same serialized arrays. Themes are looked up by index, with a
 * fallback to the first theme. Effect, standalone decoration and bridge brushes use 1-based
 * indices, where 0 or below yields an empty "none" set. GetIsBlocking combines these lookups to
 * decide, for each map value type, whether a cell blocks travel. RebuildTextureArrays stores
 * freshly built terrain, water and road texture arrays in the settings.
 */
using System;
using System.Linq;
using Fennelia.Cartography.Sky;
using SongsOfConquest;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    [CreateAssetMenu(menuName = "Fennelia/Cartography/Manifest")]
    public class CartographyManifest : ScriptableObject, ICartographyManifest, ICartographyVisualManifest
    {
        [SerializeField] private CartographySettings _settings;
        [SerializeField] private SkySettings _skySettings;

        [SerializeField] private ThemeManifest[] _themes;
        [SerializeField] private BrushSet[] _effectBrushes;
        [SerializeField] private BrushSet[] _standaloneDecorationBrushes;
        [SerializeField] private BrushSet[] _bridgeBrushes;
        [SerializeField] private ChunkBrush[] _permanentChunkBrushes;
        [SerializeField] private WorldBrush[] _permanentWorldBrushes;
        [SerializeField] private ThemeManifest.TypeManifest[] _customTypes;

        [SerializeField] private int _decorationCount = 8;

        /// <summary>
        /// Shared set returned for index 0 or for a missing or empty array, so callers get empty
        /// brush arrays rather than null, with isBlocking false.
        /// </summary>
        private static BrushSet _noBrushSet = new BrushSet()
        {
            name = "none",
            tileBrushes = Array.Empty<TileBrush>(), 
            chunkBrushes = Array.Empty<ChunkBrush>(), 
            worldBrushes = Array.Empty<WorldBrush>()
        }; 

        public CartographySettings Settings => _settings;
        public SkySettings SkySettings => _skySettings;

        IThemeManifest[] ICartographyManifest.AllThemes => _themes.Cast<IThemeManifest>().ToArray();
        /// <summary>
        /// An index at or past the theme count falls back to theme 0; for example, index 12 with 10
        /// themes returns the first theme.
        /// </summary>
        IThemeManifest ICartographyManifest.GetTheme(int index) => _themes.Length <= index ? _themes[0] : _themes[index];
        public int effectBrushCount => _effectBrushes.Length;
        public int decorationBrushesCount => _decorationCount;
        public int roadBrushesCount => 2;
        public int standaloneDecorationBrushesCount => _standaloneDecorationBrushes.Length;
        /// <summary>
        /// Index 1 maps to slot 0, and higher indices clamp to the last entry; for example, index 7
        /// with 3 effects gives GetSafeIndex(6) = min(6, 2) = 2.
        /// </summary>
        public BrushSet GetEffectBrush(int index) => index <= 0 || _effectBrushes == null || _effectBrushes.Length == 0 ? _noBrushSet : _effectBrushes[GetSafeIndex(index-1, _effectBrushes)];
        public BrushSet GetStandaloneDecorationBrush(int index) => index <= 0 || _standaloneDecorationBrushes == null || _standaloneDecorationBrushes.Length == 0 ? _noBrushSet : _standaloneDecorationBrushes[GetSafeIndex(index-1, _standaloneDecorationBrushes)];
        public BrushSet GetBridgeBrush(int index) => index <= 0 || _bridgeBrushes == null || _bridgeBrushes.Length == 0 ? _noBrushSet : _bridgeBrushes[GetSafeIndex(index - 1, _bridgeBrushes)];
        /// <summary>
        /// Custom types are 1-based: index 1 reads _customTypes[0].
        /// </summary>
        public ThemeManifest.TypeManifest GetCustomType(int index) => _customTypes[index - 1];
        
        /// <summary>
        /// A decoration blocks when its travel cost in theme 0 is positive, whatever the cell's
        /// theme. Any nonzero custom type blocks, while roads, water and themes never do.
        /// </summary>
        public bool GetIsBlocking(CartographyValueType valueType, byte index) => valueType switch
        {
            CartographyValueType.Decoration => index > 0 && _themes[0].GetDecoration(index).TravelCost > 0f,
            CartographyValueType.Effect => GetEffectBrush(index).isBlocking,
            CartographyValueType.Road => false,
            CartographyValueType.Water => false,
            CartographyValueType.Theme => false,
            CartographyValueType.CustomType => index > 0,
            CartographyValueType.StandaloneDecoration => GetStandaloneDecorationBrush(index).isBlocking,
            _ => false
        };
        
        public ChunkBrush[] GetPermanentChunkBrushes() => _permanentChunkBrushes;

        /// <summary>
        /// Unlike the chunk list, a missing world list is returned as an empty array.
        /// </summary>
        public WorldBrush[] GetPermanentWorldBrushes() => _permanentWorldBrushes ?? Array.Empty<WorldBrush>();

        /// <summary>
        /// Fixed bound used to reserve terrain texture slots, independent of how many themes are
        /// configured.
        /// </summary>
        public int maxThemeCount => 10;
        public ITypeVisualManifest[] CustomTypes => _customTypes.Cast<ITypeVisualManifest>().ToArray();
        IThemeVisualManifest[] ICartographyVisualManifest.AllThemes => _themes.Cast<IThemeVisualManifest>().ToArray();
        IThemeVisualManifest ICartographyVisualManifest.GetTheme(int index) => _themes.Length <= index ? _themes[0] : _themes[index];

        /// <summary>
        /// Terrain is built first, then water, then roads. If a later builder throws, the earlier
        /// arrays stay assigned.
        /// </summary>
        public void RebuildTextureArrays()
        {
            Settings.Terrain.TextureArray = this.CreateTerrainTextureArray();
            Settings.Water.TextureArray = this.CreateWaterTextureArray();
            Settings.Roads.TextureArray = this.CreateRoadTextureArray();
        }

        /// <summary>
        /// Clamps into [0, Length - 1]; a null array gives 0.
        /// </summary>
        private int GetSafeIndex(int wantedIndex, Array array) => array == null ? 0 : math.max(0, math.min(wantedIndex, array.Length - 1));
    }
}
