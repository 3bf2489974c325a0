/*
 * Builds and drives the rendered map. It keeps a padded background copy of the game map, which
 * Setup creates and HandleOriginalMapChanged keeps in sync. A CartographyRenderer draws from that
 * copy through the shared converter and a visual converter. Initialize registers a loading wait,
 * runs Rebuild synchronously, and then subscribes to reload, map-change and quality-change events.
 * Rebuild disposes the old renderer and creates a new grid renderer, background map and renderer.
 * Tick renders and feeds the renderer's statistics to the audio manager, and LateTick updates the
 * effect cameras. Dispose unsubscribes and releases all of this, after which TryGetStatistics
 * returns false.
 */
using System;
using Fennelia.Cartography;
using Fennelia.Cartography.Effects;
using Fennelia.Cartography.Grid;
using Fennelia.Cartography.Rendering;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace Fennelia.Cartography
{
    public class CartographyManager : ICartographyFacade, IInitializable, ITickable, ILateTickable, IDisposable
    {
        /// <summary>
        /// offset is where the game map sits inside the padded background map. Padding x and z
        /// widen the map, and y and w heighten it. For example, a width of 64 with padding
        /// (2,3,4,5) gives a background width of 70.
        /// </summary>
        public struct Settings
        {
            public int2 offset;
            public int4 padding;
            public SongsOfConquest.Common.Game.GameMode GameMode;
        }

        private readonly ICartographyVisualManifest _manifest;
        private readonly CartographySettings _settings;

        private ICartographyVisualProvider _visualProvider;
        private readonly ICartographyGridProvider _gridProvider;
        private readonly ICartographyConverter _converter;

        private readonly Settings _managerSettings;
        private readonly IMapManager _mapManager;

        private ICartographyRenderer _cartography;
        private ICartographyGridRenderer _gridRenderer;

        private ShaderPropertyEffectCamera _lightmapCamera;
        private ShaderPropertyEffectCamera _decalsCamera;

        private readonly CartographyAudioManager _audioManager;
        private readonly bool _allowCurvedWorld;

        private readonly ISceneLoadingWaiter _sceneLoadingWaiter;
        private readonly IMapEntityMapCache _cache;

        /// <summary>
        /// All three are replaced on every Setup, so each Rebuild starts from a fresh background
        /// map.
        /// </summary>
        private IMapProvider _backgroundMapProvider;
        private IMapManager _backgroundMapManager;
        private CartographyVisualAdapter _backgroundAdapter;

        /// <summary>
        /// Only TryGetStatistics reads this flag.
        /// </summary>
        private bool _isDisposed;
        
        public Action OnRebuilt { get; set; }
        public event Action OnUpdated;
        
        [Inject]
        public CartographyManager(ICartographyVisualManifest manifest,
                                  CartographySettings settings,
                                  ICartographyVisualProvider visualProvider,
                                  [InjectOptional]ICartographyGridProvider gridProvider,
                                  ICartographyConverter converter,
                                  ISoundManager soundManager,
                                  Settings managerSettings,
                                  IMapManager mapManager,
                                  ISceneLoadingWaiter sceneLoadingWaiter,
                                  IMapEntityMapCache cache)
        {
            _manifest = manifest;
            _settings = settings;
            _visualProvider = visualProvider;
            _gridProvider = gridProvider;
            _converter = converter;
            _managerSettings = managerSettings;
            _mapManager = mapManager;
            _sceneLoadingWaiter = sceneLoadingWaiter;
            _cache = cache;

            // A disabled camera stays null, and every later use goes through a null-conditional
            // call.
            if (_settings.Lightmap.Enabled)
            {
                _lightmapCamera = new ShaderPropertyEffectCamera(_settings.Lightmap, "_GlobalLightMap", GetLightingQuality());
            }
            
            if (_settings.Decals.Enabled)
            {
                _decalsCamera = new ShaderPropertyEffectCamera(_settings.Decals, "_GlobalDecalMap", GetDecalsQuality());
            }

            // The audio manager exists only when a sound manager is injected. It is created once
            // here and is not recreated by Rebuild.
            if (soundManager != null)
            {
                _audioManager = new CartographyAudioManager(soundManager,
                                                            manifest,
                                                            _settings.StatisticsUpdateInterval,
                                                            _managerSettings.GameMode,
                                                            _mapManager.MapType);
            }

            // The shared converter holds the offset, and UpdatePoint reads it back when placing
            // copied cells.
            _converter.Offset = managerSettings.offset;
        }
        
        public void Initialize()
        {
            // Completing the async only after Rebuild returns keeps the loading waiter blocked
            // until the first build is finished.
            var async = new Async();
            _sceneLoadingWaiter.WaitFor(async, "Rebuilding Cartography");
            
            // Do initial setup
            Rebuild();
            
            // Visual update is done, other facade can initialize
            async.Complete();

            // Subscribing after the first Rebuild guarantees that the background map exists before
            // HandleOriginalMapChanged can run.
            _visualProvider.OnReload += Rebuild;
            _mapManager.OnChanged += HandleOriginalMapChanged;
            
            CartographyConstants.onQualityChanged += HandleClientSettingsChanged;
            // Called once so the cameras pick up the current quality setting immediately.
            HandleClientSettingsChanged();
        }

        private void Setup()
        {
            _backgroundMapProvider = new MapProvider();
            _backgroundMapManager = new MapManager(_backgroundMapProvider);
            _backgroundAdapter = new CartographyVisualAdapter(_manifest, _backgroundMapManager, _backgroundMapProvider, _cache);
            
            // Copy information to world map
            var map = new MapFormat(_mapManager.Width + _managerSettings.padding.x + _managerSettings.padding.z,
                                    _mapManager.Height + _managerSettings.padding.y + _managerSettings.padding.w)
            {
                Metadata =
                {
                    SeedOffset = _mapManager.GetSeedOffset().ToVector2Int(),
                    Type = _mapManager.MapType
                }
            };
            // Passing false for silent raises OnMapReplaced on this private provider.
            _backgroundMapProvider.ReplaceMap(map, false);
            
            // Iterates over the converter's world size, not the padded size, and copies each game
            // cell to its offset position.
            for (int x = 0; x < _converter.WorldSize.x; x++)
            {
                for (int y = 0; y < _converter.WorldSize.y; y++)
                {
                    UpdatePoint(new(x, y));
                }
            }
            // Applied once after all copies, instead of once per cell.
            _backgroundMapManager.Apply(true);
            _manifest.RebuildTextureArrays();
            
            // Create the visual converter now the visual map has been created
            VisualConverter?.Dispose();
            // The copy works directly on the background adapter, so its offset is zero: the cells
            // were already shifted when copied. Its area of interest is the game map's rectangle
            // placed at the offset.
            VisualConverter = _converter.Copy(_backgroundAdapter);
            VisualConverter.Offset = int2.zero;
            VisualConverter.SetAreaOfInterest(new RectInt(_managerSettings.offset.ToVector2Int(), new Vector2Int(_mapManager.Width, _mapManager.Height)));
        }
        
        /// <summary>
        /// Copies every changed cell first and then applies the background map once for the whole
        /// batch.
        /// </summary>
        private void HandleOriginalMapChanged(Vector2Int[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                UpdatePoint(points[i]);
            }
            
            _backgroundMapManager.Apply(true);
        }

        private void UpdatePoint(Vector2Int samplePos)
        {
            // The sample position is in game-map coordinates, and the destination is shifted by
            // the offset. With an offset of (2,3), the cell (5,7) is copied to (7,10).
            var position = samplePos + _converter.Offset.ToVector2Int();
            _mapManager.CopyTo(_backgroundMapManager, samplePos, position);
        }
        
        private void HandleClientSettingsChanged()
        {
            var quality = GetLightingQuality();
            _lightmapCamera?.SetQuality(quality);
            _decalsCamera?.SetQuality(GetDecalsQuality());
        }

        /// <summary>
        /// VeryLow and Low map to Low; Medium and High map to VeryHigh; any other value falls back
        /// to Low.
        /// </summary>
        ShaderPropertyEffectCamera.Quality GetDecalsQuality()
        {
            switch (CartographyConstants.quality)
            {
                case CartographyQuality.VeryLow:
                case CartographyQuality.Low:
                    return ShaderPropertyEffectCamera.Quality.Low;
                case CartographyQuality.Medium:
                case CartographyQuality.High:
                    return ShaderPropertyEffectCamera.Quality.VeryHigh;
                default:
                    return ShaderPropertyEffectCamera.Quality.Low;
            }
        }

        /// <summary>
        /// VeryLow maps to Low; Low and Medium map to Medium; High maps to High; any other value
        /// falls back to Low.
        /// </summary>
        ShaderPropertyEffectCamera.Quality GetLightingQuality()
        {
            switch (CartographyConstants.quality)
            {
                case CartographyQuality.VeryLow:
                    return ShaderPropertyEffectCamera.Quality.Low;
                case CartographyQuality.Low:
                case CartographyQuality.Medium:
                    return ShaderPropertyEffectCamera.Quality.Medium;
                case CartographyQuality.High:
                    return ShaderPropertyEffectCamera.Quality.High;
                default:
                    return ShaderPropertyEffectCamera.Quality.Low;
            }
        }
        
        /// <summary>
        /// Renders the map and grid first, so the audio manager receives statistics from this
        /// frame's render.
        /// </summary>
        public void Tick()
        {
            _cartography?.Render();
            _gridRenderer?.Render();
            if (_cartography != null)
                _audioManager?.Update(_cartography.Statistics);
        }

        /// <summary>
        /// The effect cameras update in LateTick, after every Tick has rendered.
        /// </summary>
        public void LateTick()
        {
            _lightmapCamera?.Update();
            _decalsCamera?.Update();
        }

        private void Rebuild()
        {
            // Release old
            if (_cartography != null)
            {
                // HandleUpdate is detached before disposal, so position changes cannot reach a
                // disposed renderer.
                _visualProvider.OnPositionChanged -= HandleUpdate;
                _cartography?.Dispose();
                _cartography = null;
            }

            if (_gridProvider != null)
            {
                _gridRenderer?.Dispose();
                // When a grid provider exists, the grid renderer is recreated on every rebuild and
                // shares the effect cameras.
                _gridRenderer = new GridRenderer(_settings.Grid, _gridProvider, _converter, _decalsCamera, _lightmapCamera);
            }

            Setup();

            // The renderer reads from the background adapter and receives both the game-map
            // converter and the visual converter.
            _cartography = new CartographyRenderer(_settings, 
                                                   _backgroundAdapter,
                                                   _converter,
                                                   VisualConverter, 
                                                   false);
            
            // A full update runs before HandleUpdate is subscribed, so incremental updates only
            // arrive after the renderer is populated.
            _cartography.Update();
            _visualProvider.OnPositionChanged += HandleUpdate;
            OnRebuilt?.Invoke();
        }

        // Releases and nullifies state to force-catch errors in a more readable way than an exception
        // Not necessary but this class can get a little hard to follow
        public void Dispose()
        {
            // Set first, so TryGetStatistics stops using the renderer before it is disposed.
            _isDisposed = true;

            _visualProvider.OnReload -= Rebuild;
            _visualProvider.OnPositionChanged -= HandleUpdate;
            _visualProvider = null;
            _cartography?.Dispose();
            _cartography = null;
            _gridRenderer?.Dispose();
            
            _lightmapCamera?.Dispose();
            _decalsCamera?.Dispose();
            _audioManager?.Dispose();

            _mapManager.OnChanged -= HandleOriginalMapChanged;
            
            CartographyConstants.onQualityChanged -= HandleClientSettingsChanged;
            VisualConverter?.Dispose();
        }

        private void HandleUpdate(int2[] positions)
        {
            // Forwards the changed positions to the renderer, then notifies OnUpdated listeners.
            _cartography.Update(positions);
            OnUpdated?.Invoke();
        }

        public Texture2D GenerateMinimap() => _cartography?.GenerateMinimap();

        /// <summary>
        /// Texture arrays are always reloaded. A hard reload also reinitializes brushes and
        /// generators. Either way, a full update follows.
        /// </summary>
        public void Reload(bool hard)
        {
            _cartography.ReloadTextureArrays();
            if (hard)
            {
                _cartography.ReinitializeBrushes();
                _cartography.ReloadGenerators();
            }
            _cartography?.Update();
        }
        
        /// <summary>
        /// After Dispose this returns a default ChunkStatistics and false; otherwise it returns the
        /// current renderer's statistics.
        /// </summary>
        public bool TryGetStatistics(out ChunkStatistics statistics)
        {
            if (_isDisposed)
            {
                statistics = new ChunkStatistics();
                return false;
            }

            statistics = _cartography.Statistics;
            return true;
        }

        public Async ForceUpdate()
        {
            // The returned Async completes when the renderer invokes the callback.
            var async = new Async();
            _cartography.ForceUpdate(() => async.Complete());
            return async;
        }

        public Async ForceUpdate(int2 point, int radius = 1)
        {
            var async = new Async();
            _cartography.ForceUpdate(point, radius, () => async.Complete());
            return async;
        }

        public Async ForceUpdateBetween(int2 start, int2 end, int radius = 1)
        {
            var async = new Async();
            _cartography.ForceUpdateBetween(start, end, radius, () => async.Complete());
            return async;
        }

        public IEffectCamera LightmapCamera => _lightmapCamera;
        public IEffectCamera DecalCamera => _decalsCamera;
        /// <summary>
        /// VisualMap is the padded background copy, while Map is the original game map.
        /// </summary>
        public IMapManager VisualMap => _backgroundMapManager;
        public IMapManager Map => _mapManager;
        public int4 Padding => _managerSettings.padding;
        
        /// <summary>
        /// Replaced on every Setup, and the previous converter is disposed first.
        /// </summary>
        public ICartographyConverter VisualConverter { get; private set; }

        /// <summary>
        /// This property is set-only, and the value is ignored when the lightmap is disabled.
        /// </summary>
        public Color LightmapBackgroundColor
        {
            set
            {
                if (_lightmapCamera != null)
                    _lightmapCamera.BackgroundColor = value;
            }
        }
        
        /// <summary>
        /// A minimal provider holding a single MapFormat. GetMap returns null until ReplaceMap is
        /// first called.
        /// </summary>
        private class MapProvider : IMapProvider
        {
            public Action OnMapReplaced { get; set; }

            private MapFormat _map;

            public MapFormat GetMap() => _map;

            public void ReplaceMap(MapFormat map, bool silent)
            {
                _map = map;

                if (!silent)
                {
                    OnMapReplaced?.Invoke();
                }
            }
        }
    }
}
