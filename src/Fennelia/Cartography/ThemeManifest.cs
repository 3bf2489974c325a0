/*
 * Stores one map visual theme as a Unity asset: water, six terrain types, roads, eleven decoration
 * kinds and theme-wide brushes, all edited in the inspector. The same serialized fields are served
 * through two interface views, IThemeManifest and IThemeVisualManifest, whose members differ only
 * in the interface types they return. Callers pass integer indices, which two private lookup
 * methods map to fields; unknown values fall back to a default entry. Nested serializable classes
 * hold the data for each section and expose it through read-only properties.
 */
using System;
using Fennelia.Cartography.Sky;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Adds an entry to the Unity asset creation menu so theme assets can be created directly in
    /// the editor.
    /// </summary>
    [CreateAssetMenu(menuName = "Fennelia/Cartography/Theme Manifest")]
    public class ThemeManifest : ScriptableObject, IThemeVisualManifest
    {
        /// <summary>
        /// Each TileVisualType member is cast to int to match the incoming index. Any index not
        /// listed, including negative ones, returns _seabed.
        /// </summary>
        private ThemeManifest.TypeManifest GetInternalType(int index)
        {
            return index switch
            {
                (int)TileVisualType.Seabed => _seabed,
                (int)TileVisualType.Arid => _arid,
                (int)TileVisualType.Dry => _dry,
                (int)TileVisualType.Temperate => _temperate,
                (int)TileVisualType.Wet => _wet,
                (int)TileVisualType.Special => _special,
                _ => _seabed,
            };
        }
        /// <summary>
        /// The integer is cast to TileDecorationType before matching, and values not listed return
        /// _aridTrees.
        /// </summary>
        private ThemeManifest.DecorationManifest GetInternalDecoration(int decoration)
        {
            return (TileDecorationType)decoration switch
            {
                TileDecorationType.AridTrees =>_aridTrees,
                TileDecorationType.TemperateTrees => _temperateTrees,
                TileDecorationType.Mountains =>_mountains,
                TileDecorationType.Blockers =>_blockers,
                TileDecorationType.Lights =>_lights,
                TileDecorationType.Walls =>_walls,
                TileDecorationType.Deforestation =>_deforestation,
                TileDecorationType.Farmland =>_farmland,
                TileDecorationType.Blockers2 =>_blockers2,
                TileDecorationType.Blockers3 =>_blockers3,
                TileDecorationType.Blockers4 =>_blockers4,
                _ => _aridTrees,
            };
        }

        /// <summary>
        /// Explicit implementations keep these members off the class's public surface, so they are
        /// reached only through IThemeManifest.
        /// </summary>
        IWaterManifest IThemeManifest.Water => _water;
        /// <summary>
        /// Builds a new array on every read, in the order seabed, arid, dry, temperate, wet,
        /// special.
        /// </summary>
        ITypeManifest[] IThemeManifest.AllTypes => new ITypeManifest[] { _seabed, _arid, _dry, _temperate, _wet, _special };
        ITypeManifest IThemeManifest.GetType(int index) => GetInternalType(index); 
        IRoadManifest IThemeManifest.Roads => _roads;
        IDecorationManifest IThemeManifest.GetDecoration(int decoration) => GetInternalDecoration(decoration);
        public ChunkBrush[] ChunkBrushes => _chunkBrushes;
        public WorldBrush[] WorldBrushes => _worldBrushes;
        public ContentProfileType ContentProfile => _contentProfile;
        public string Name => _name;
        public string NameKey => _nameKey;
        
        /// <summary>
        /// Defaults to Either when the asset does not set a profile.
        /// </summary>
        [SerializeField]
        private ContentProfileType _contentProfile = ContentProfileType.Either;

        [Header("Localization")]
        [SerializeField]
        private string _name = "arleon";
        [SerializeField]
        private string _nameKey = "Factions/Arleon/Name";
        
        [SerializeField]
        private Texture2D _minimapTexture;
        
        [SerializeField]
        private WaterManifest _water;

        [Header("Types")]
        
        [SerializeField]
        private TypeManifest _seabed;
        [SerializeField]
        private TypeManifest _arid;
        [SerializeField]
        private TypeManifest _dry;
        [SerializeField]
        private TypeManifest _temperate;
        [SerializeField]
        private TypeManifest _wet;
        [SerializeField]
        private TypeManifest _special;

        [Header("Roads")]
        [SerializeField]
        private RoadManifest _roads;
        
        [Header("Decorations")]
        [SerializeField]
        private DecorationManifest _aridTrees;
        [SerializeField]
        private DecorationManifest _temperateTrees;
        [SerializeField]
        private DecorationManifest _mountains;
        [SerializeField]
        private DecorationManifest _blockers;
        [SerializeField]
        private DecorationManifest _lights;
        [SerializeField]
        private DecorationManifest _walls;
        [SerializeField]
        private DecorationManifest _deforestation;
        [SerializeField]
        private DecorationManifest _farmland;
        [SerializeField]
        private DecorationManifest _blockers2;
        [SerializeField]
        private DecorationManifest _blockers3;
        [SerializeField]
        private DecorationManifest _blockers4;
        
        [Header("Brushes")]
        [SerializeField]
        private ChunkBrush[] _chunkBrushes;
        [SerializeField]
        private WorldBrush[] _worldBrushes;

        /// <summary>
        /// Returns the same field objects as the IThemeManifest members above, typed to the visual
        /// interfaces.
        /// </summary>
        IWaterVisualManifest IThemeVisualManifest.Water => _water;
        ITypeVisualManifest[] IThemeVisualManifest.AllTypes => new ITypeVisualManifest[] { _seabed, _arid, _dry, _temperate, _wet, _special };
        ITypeVisualManifest IThemeVisualManifest.GetType(int index) => GetInternalType(index);
        IRoadVisualManifest IThemeVisualManifest.Roads => _roads;
        /// <summary>
        /// Unlike the type lookup this one is public, so it can be called on the concrete class as
        /// well as through the interface.
        /// </summary>
        public IDecorationVisualManifest GetDecoration(int decoration) => GetInternalDecoration(decoration);
        /// <summary>
        /// Appends the type's NameKey to the theme name. For example, a theme named "arleon" and a
        /// type key "Foo" give "arleonFoo". An unknown index uses the seabed type's key.
        /// </summary>
        public string GetSoundKey(int index)
        {
            TypeManifest type = GetInternalType(index);
            return _name + type.NameKey;
        }
        
        public Texture2D MinimapTexture => _minimapTexture;
        
        /// <summary>
        /// Holds the shallow and deep water surface textures and the brush set used for water.
        /// </summary>
        [Serializable]
        public class WaterManifest : IWaterVisualManifest
        {
            [Header("Textures")]
            [FormerlySerializedAs("_surfaceTexture")]
            [SerializeField]
            private Texture2D _shallowSurfaceTexture;
            [FormerlySerializedAs("_fallTexture")]
            [SerializeField]
            private Texture2D _deepSurfaceTexture;

            [Space]
            [SerializeField]
            private BrushSet _brushes;
            
            public Texture2D ShallowSurfaceTexture => _shallowSurfaceTexture;
            public Texture2D DeepSurfaceTexture => _deepSurfaceTexture;
            public BrushSet Brushes => _brushes;
        }
        
        /// <summary>
        /// Pairs a base texture with an effect texture for each of the two road surfaces, dirt and
        /// cobblestone.
        /// </summary>
        [Serializable]
        public class RoadManifest : IRoadVisualManifest
        {
            [SerializeField]
            private Texture2D _dirtTexture;
            [SerializeField]
            private Texture2D _dirtEffect;
            [SerializeField]
            private Texture2D _cobblestoneTexture;
            [SerializeField]
            private Texture2D _cobblestoneEffect;
            
            public Texture2D DirtTexture => _dirtTexture;
            public Texture2D DirtEffect => _dirtEffect;
            public Texture2D CobblestoneTexture => _cobblestoneTexture;
            public Texture2D CobblestoneEffect => _cobblestoneEffect;
        }
        
        /// <summary>
        /// Describes one terrain type: localization keys, a special-effect key, walkability and
        /// cost for pathfinding, sky and average colours, textures, brushes and an elevation
        /// offset.
        /// </summary>
        [Serializable]
        public class TypeManifest : ITypeVisualManifest
        {
            public string NameKey => _nameKey;
            public string DescriptionKey => _descriptionKey;
            public string SpecialEffectKey => _specialEffectKey;
            /// <summary>
            /// An unwalkable type reports positive infinity whatever _travelCost holds. A walkable
            /// type with _travelCost 1.5 reports 1.5.
            /// </summary>
            public float TravelCost => _isWalkable? _travelCost : float.PositiveInfinity;
            public Color AverageColor => _averageColor;
            public ISkyColor SkyColor => _skyColor;
            public TypeTextureSet Textures => _textures;
            public TileBrush[] TileBrushes => _tileBrushes;
            public ChunkBrush[] ChunkBrushes => _chunkBrushes;
            public WorldBrush[] WorldBrushes => _worldBrushes;
            public int ElevationOffset => _elevationOffset;
            
            [Header("Localization")]
            [SerializeField]
            private string _nameKey = "";
            [SerializeField]
            private string _descriptionKey = "";
            [Header("SpecialEffects")]
            [SerializeField]
            private string _specialEffectKey;
            
            [Header("Pathfinding")]
            [Tooltip("Uncheck this box if the tile should not be walkable at all.")]
            [SerializeField]
            private bool _isWalkable = true;
            /// <summary>
            /// Read only through TravelCost, which ignores this value when _isWalkable is false.
            /// </summary>
            [Tooltip("Returns the normal cost it takes to travel over this tile. 1.0f is the normal cost")]
            [SerializeField]
            public float _travelCost = 1f;
            
            [Header("Sky Color")]
            [SerializeField]
            private SkyColor _skyColor;
            
            [Header("Colors")]
            [SerializeField]
            private Color _averageColor = Color.magenta;
            
            [Header("Ground Type")]
            [Header("Textures")]
            [SerializeField]
            private TypeTextureSet _textures;

            [Header("Brushes")]
            [SerializeField]
            private TileBrush[] _tileBrushes;
            [SerializeField]
            private ChunkBrush[] _chunkBrushes;
            [SerializeField]
            private WorldBrush[] _worldBrushes;
            
            [Header("Elevation")]
            [SerializeField]
            private int _elevationOffset;
        }
        
        /// <summary>
        /// Shares the pathfinding, colour and brush layout of TypeManifest and adds an
        /// editor-visibility flag and an audio key. It has no sky colour, textures or elevation.
        /// </summary>
        [Serializable]
        public class DecorationManifest : IDecorationVisualManifest
        {
            public bool ShowInEditor => _showInEditor;
            public string NameKey => _nameKey;
            public string DescriptionKey => _descriptionKey;
            public string SoundKey => _soundKey;
            /// <summary>
            /// Same rule as the terrain types: unwalkable gives positive infinity, otherwise the
            /// stored cost is returned as is.
            /// </summary>
            public float TravelCost => _isWalkable? _travelCost : float.PositiveInfinity;
            public Color AverageColor => _averageColor;
            public TileBrush[] TileBrushes => _tileBrushes;
            public ChunkBrush[] ChunkBrushes => _chunkBrushes;
            public WorldBrush[] WorldBrushes => _worldBrushes;

            /// <summary>
            /// Defaults to true and is exposed through ShowInEditor.
            /// </summary>
            [SerializeField]
            private bool _showInEditor = true;

            
            [Header("Localization")]
            [SerializeField]
            private string _nameKey = "";
            [SerializeField]
            private string _descriptionKey = "";
            
            [Header("Audio")]
            [SerializeField]
            private string _soundKey;
            
            [Header("Pathfinding")]
            [Tooltip("Uncheck this box if the tile should not be walkable at all.")]
            [SerializeField]
            private bool _isWalkable = true;
            [Tooltip("Returns the normal cost it takes to travel over this tile. 1.0f is the normal cost")]
            [SerializeField]
            public float _travelCost = 1f;
            
            [Header("Colors")]
            [SerializeField]
            private Color _averageColor = Color.magenta;

            [Header("Brushes")]
            [SerializeField]
            private TileBrush[] _tileBrushes;
            [SerializeField]
            private ChunkBrush[] _chunkBrushes;
            [SerializeField]
            private WorldBrush[] _worldBrushes;
        }
    }
}
