/*
 * Turns a seed and a layout into a complete adventure map. Generate reloads the remote settings,
 * seeds the shared random generator and picks a sublayout. It then runs the library generator and
 * a fixed chain of coroutines on the async task processor. The coroutines paint terrain, roads,
 * buildings, hostiles, portals and region content into one MapFormat. They share state through
 * fields: _map, _random, _mapTranslator, _freedomChecker and _spawnPointManager are created by
 * early steps and read by later ones, so the order of the chain matters. Every placed entity goes
 * through CreateState, which also blocks its tiles so later placements avoid them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cinemachine;
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using Fennelia.Collections;
using Fennelia.GameConfig;
using Fennelia.Grid;
using Fennelia.MapGenerator;
using Fennelia.MapGenerator.Internal;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities;
using Newtonsoft.Json.Linq;
using SongsOfConquest.Adventure.Map.Utils;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Map;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.UI;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Utilities.Extension;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// Serves as the map provider for the minimap renderer as well as the generator, so GetMap
    /// returns the map that is being built.
    /// </summary>
    public class RandomMapGenerator : IRandomMapGenerator, IMapProvider, IDisposable
    {
        public Action OnMapReplaced { get; set; }

        /// <summary>
        /// Budget in milliseconds, compared with Stopwatch.ElapsedMilliseconds in ShouldYield.
        /// </summary>
        private const float WorkTimeBudgetPerFrame = 50;

        private readonly IAsyncTaskProcessor _asyncTaskProcessor;
        private readonly IFactionLookup _factionLookup;
        private readonly IMapEntityManifest _mapEntityManifest;
        private readonly IObjectSerializer _objectSerializer;

        private readonly IRandomMapGeneratorLayoutManifest _layoutManifest;
        private readonly IRandomMapGeneratorBlueprintManifest _blueprintManifest;
        private readonly ICartographyManifest _cartographyManifest;

        private readonly ILog _log;
        private readonly IGameConfig _gameConfig;
        private readonly ILocalizationHandler _localizationHandler;

        private readonly IRemoteConfigProvider _remoteConfigProvider;
        /// <summary>
        /// JSON for the base generator settings. CreateSettings merges the remote overrides on top
        /// of it each time the remote config changes.
        /// </summary>
        private readonly string _defaultJson;

        /// <summary>
        /// Built with this instance as its map source, so it draws whatever _map holds when the
        /// completion callback asks for a minimap.
        /// </summary>
        private CartographyMinimapProvider _minimapProvider;

        /// <summary>
        /// Kept after Generate because HandleSeed and GetRandomSeedAt read it when the coroutines
        /// run.
        /// </summary>
        private uint _seed;

        /// <summary>
        /// One generator shared by every step. GetRandomRangeAt reseeds it per point, so every draw
        /// after such a call continues from that point's seed rather than the original sequence.
        /// </summary>
        private Random _random;
        private bool _hostileRestrictions;
        private bool _competitiveGroupedRegions;

        private MapFormat _map;
        private RandomMapCartographyProvider _provider;

        /// <summary>
        /// Library generator whose Result (tile regions, roads, origins, guards, spawn points,
        /// edges) feeds every later step. It lives only from Generate until the completion
        /// callback.
        /// </summary>
        private global::Fennelia.MapGenerator.RandomMapGenerator _generator;
        /// <summary>
        /// Scratch buffer that DrawCircle passes to PointsInCircle. It is allocated with persistent
        /// memory per Generate and released in the completion callback or Dispose.
        /// </summary>
        private NativeArray<int2> _operationsArray;

        /// <summary>
        /// Records whether a GoldMine or RandomDropLocation has been placed, so ValidateGamemode
        /// only adds one when none exists. It is cleared after that check.
        /// </summary>
        private HashSet<AdventureMapEntities> _gamemodeEntities = new HashSet<AdventureMapEntities>();
        private SpawnPointManager _spawnPointManager;
        private FreedomChecker _freedomChecker;
        private Translator _mapTranslator;
        private FactionTypes[] _playerFactions;

        private RandomMapGeneratorLayoutContainer _selectedSublayout;
        private IRandomMapGeneratorBlueprint _blueprint;

        private LayoutMinimapGenerator _layoutMinimapGenerator;

        private MapGeneratorSettings _settings;

        private const int AdditionalBlockingHeight = 1;
        /// <summary>
        /// Eight neighbour offsets in a fixed order. CreateState clears the first one in front of
        /// non-pickups and the first four around EntitiesToClear. TryCreateGuardingHostile and
        /// TryMovePoint try them in this order.
        /// </summary>
        private static int2[] DesiredSpawnDirections =
        {
            new int2(0, -1), new int2(1, -1), new int2(-1, -1), new int2(-1, 0),
            new int2(1, 0), new int2(-1, 1), new int2(1, 1), new int2(0, 1)
        };

        /// <summary>
        /// Offsets, relative to a settlement's anchor point, where roads should meet it.
        /// GetTownRoadConnectionPointsFromLocation chooses between them by footprint size.
        /// </summary>
        private readonly RoadConnectionPoints TownRoadConnections = new RoadConnectionPoints(new int2(2, 6), new int2(9, 0), new int2(2, -5), new int2(-5, 0));
        private readonly RoadConnectionPoints LargeSettlementRoadConnections = new RoadConnectionPoints(new int2(2, 4), new int2(7, -1), new int2(1, -3), new int2(-3, -1));
        private readonly RoadConnectionPoints SmallSettlementConnections = new RoadConnectionPoints(new int2(2, 2), new int2(5, -1), new int2(0, -3), new int2(-2, -1));

        /// <summary>
        /// Entities that get a wider cleared area: CreateState clears four neighbours around them
        /// instead of one.
        /// </summary>
        private static AdventureMapEntities[] EntitiesToClear = new[] { AdventureMapEntities.Bear };

        /// <summary>
        /// Bounds used to interpolate the troop stack count in GetRandomTroopCount.
        /// </summary>
        private const int MinTroopStacks = 2;
        private const int MaxTroopStacks = 9;

        /// <summary>
        /// Range from which GetRandomTroopCount draws the gold value that maps to the maximum stack
        /// count.
        /// </summary>
        private const int MinDifficultyThreshold = 9000;
        private const int MaxDifficultyThreshold = 32000;

        /// <summary>
        /// North, east, south and west road meeting points of one settlement footprint.
        /// </summary>
        private struct RoadConnectionPoints
        {
            public int2 N { get; }
            public int2 E { get; }
            public int2 S { get; }
            public int2 W { get; }

            public RoadConnectionPoints(int2 north, int2 east, int2 south, int2 west)
            {
                N = north;
                E = east;
                S = south;
                W = west;
            }

            /// <summary>
            /// Returns the four points in N, E, S, W order, shifted to world coordinates by the
            /// anchor offset.
            /// </summary>
            public readonly int2[] GetPoints(int2 offset)
            {
                return new[] { N + offset, E + offset, S + offset, W + offset };
            }
        }

        /// <summary>
        /// Wraps one entity being placed. Setup callbacks edit the altered state, and Format
        /// serialises it together with an untouched original built from the same blueprint.
        /// </summary>
        private class MapEntityContainer
        {
            private readonly IObjectSerializer _objectSerializer;

            private IMapEntityState _alteredState;
            private readonly IMapEntityState _originalState;

            public MapEntityContainer(IObjectSerializer objectSerializer, IMapEntityManifest manifest, AdventureMapEntities mapEntityId, int2 point)
            {
                _objectSerializer = objectSerializer;

                var innerMapEntityId = (ushort)mapEntityId;
                var innerMapEntityBlueprint = manifest.GetBlueprint(innerMapEntityId);

                // Editable copy that component lookups and the Point setter act on.
                _alteredState = new MapEntityState(string.Empty, 0, innerMapEntityId, innerMapEntityBlueprint.CreateData(), innerMapEntityBlueprint.IsVisibleInGame, innerMapEntityBlueprint.Category, innerMapEntityBlueprint.EditorCategory)
                {
                    Position = point.ToVector2Int()
                };

                // Second state built from identical blueprint data. It is never edited and is
                // passed alongside the altered state to Format.
                _originalState = new MapEntityState(string.Empty, 0, innerMapEntityId, innerMapEntityBlueprint.CreateData(), innerMapEntityBlueprint.IsVisibleInGame, innerMapEntityBlueprint.Category, innerMapEntityBlueprint.EditorCategory)
                {
                    Position = point.ToVector2Int()
                };
            }

            public T GetComponentData<T>() where T : class, IMapEntityComponentOverridableData
            {
                return _alteredState.GetComponentData<T>();
            }

            public bool TryGetComponentData<T>(out T component) where T : class, IMapEntityComponentOverridableData
            {
                return _alteredState.TryGetComponentData(out component);
            }

            public bool HasComponentData<T>() where T : class, IMapEntityComponentOverridableData
            {
                return _alteredState.TryGetComponentData<T>(out _);
            }

            /// <summary>
            /// Produces the map-file entry that CreateState adds to the map contents, so edits made
            /// after Format are not saved.
            /// </summary>
            public MapEntityFormat Format()
            {
                return _alteredState.Format(_objectSerializer, _originalState);
            }

            public int2 Point
            {
                get => _alteredState.Position.ToInt2();
                set => _alteredState.Position = value.ToVector2Int();
            }

            public ushort BlueprintId => _alteredState.BlueprintId;
        }

        /// <summary>
        /// Picks scattered free tiles near a start point for a group of entities. It keeps a
        /// frontier of candidate tiles that grows outward from each tile it hands out.
        /// </summary>
        private class RandomSpawnPointFinder
        {
            private readonly Random _random;
            private readonly FreedomChecker _freedomChecker;

            private List<int2> _possibleLocations = new List<int2>();

            private readonly bool _allowStandingOnRoads;
            /// <summary>
            /// When roads are allowed, the stand-on check is used and includeSoftBlock has no
            /// effect. Otherwise the stricter IsFree check honours soft blocks as requested.
            /// </summary>
            private bool IsFree(int2 point, bool includeSoftBlock)
            {
                if (_allowStandingOnRoads)
                {
                    return _freedomChecker.IsFreeToStandOn(point);
                }

                return _freedomChecker.IsFree(point, includeSoftBlock);
            }

            /// <summary>
            /// Rejects a candidate when the tile at y-1, which TrySpawnChildren calls North, is not
            /// walkable environment. This keeps that side of the spawned entity open.
            /// </summary>
            private bool IsFreeFromEnvironmentEdge(int2 point)
            {
                if (!_freedomChecker.IsWalkableEnvironment(point + new int2(0, -1), false))
                    return false;

                return true;
            }

            public RandomSpawnPointFinder(Random random, FreedomChecker freedomChecker, int2 startingPoint, bool allowStandingOnRoads)
            {
                _random = random;
                _freedomChecker = freedomChecker;
                _allowStandingOnRoads = allowStandingOnRoads;


                // If the start tile is taken, the four orthogonal neighbours seed the frontier
                // instead. If all of them are blocked too, the frontier is empty and TryGetPoint
                // fails.
                if (!TryAddLocation(startingPoint))
                    TryAddNeighborsOf(startingPoint);
            }

            private void TryAddNeighborsOf(int2 point)
            {
                TryAddLocation(point + new int2(0, -1));
                TryAddLocation(point + new int2(-1, 0));
                TryAddLocation(point + new int2(1, 0));
                TryAddLocation(point + new int2(0, 1));
            }

            /// <summary>
            /// Duplicates are refused, so a tile enters the frontier at most once while it is
            /// present.
            /// </summary>
            private bool TryAddLocation(int2 newPoint, bool includeSoftBlock = false)
            {
                if (_possibleLocations.Contains(newPoint))
                    return false;

                if (!IsFree(newPoint, includeSoftBlock))
                    return false;

                _possibleLocations.Add(newPoint);
                return true;
            }

            /// <summary>
            /// Draws random frontier tiles until one passes both freedom checks, dropping each one
            /// that fails. It returns false once the frontier is empty. On success the tile's
            /// neighbours join the frontier, so later calls tend to land next to earlier ones.
            /// </summary>
            public bool TryGetPoint(out int2 point, bool includeSoftBlock = false)
            {
                point = new int2();

                int index;
                int2 p;

                while (true)
                {
                    if (_possibleLocations.Count == 0)
                        return false;

                    // Upper bound is exclusive, so any index of the list can be drawn.
                    index = _random.NextInt(0, _possibleLocations.Count);
                    p = _possibleLocations[index];

                    if (!IsFree(p, includeSoftBlock))
                        _possibleLocations.RemoveAt(index);
                    else if (IsFreeFromEnvironmentEdge(p))
                        break;
                    else
                        _possibleLocations.RemoveAt(index);
                }

                point = p;

                // Neighbours are appended at the end of the list. Removing by the saved index
                // afterwards therefore still removes the chosen tile.
                TryAddNeighborsOf(point);
                _possibleLocations.RemoveAt(index);

                return true;
            }
        }

        /// <summary>
        /// Builds the settings once at construction and again on every remote config change.
        /// _settings is therefore ready before the first Generate call.
        /// </summary>
        public RandomMapGenerator(IAsyncTaskProcessor asyncTaskProcessor,
            IFactionLookup factionLookup,
            IMapEntityManifest mapEntityManifest,
            IObjectSerializer objectSerializer,
            IRandomMapGeneratorLayoutManifest layoutManifest,
            IRandomMapGeneratorBlueprintManifest blueprintManifest,
            ICartographyVisualManifest cartographyVisualManifest,
            ICartographyManifest cartographyManifest, 
            LayoutMinimapGeneratorSettings layoutMinimapGeneratorSettings,
            ILog log, 
            IGameConfig gameConfig,
            ILocalizationHandler localizationHandler,
            IRemoteConfigProvider remoteConfigProvider,
            string defaultJson)
        {
            _asyncTaskProcessor = asyncTaskProcessor;
            _factionLookup = factionLookup;
            _mapEntityManifest = mapEntityManifest;
            _objectSerializer = objectSerializer;
            _layoutManifest = layoutManifest;
            _blueprintManifest = blueprintManifest;
            _cartographyManifest = cartographyManifest;

            _layoutMinimapGenerator = new LayoutMinimapGenerator(layoutMinimapGeneratorSettings);

            _log = log;
            _gameConfig = gameConfig;
            _localizationHandler = localizationHandler;

            _remoteConfigProvider = remoteConfigProvider;
            _defaultJson = defaultJson;

            _minimapProvider = new CartographyMinimapProvider(cartographyVisualManifest, this);

            _remoteConfigProvider.OnChanged += HandleRemoteConfigChanged;
            HandleRemoteConfigChanged();
        }

        /// <summary>
        /// Starts the stopwatch on the first call. Once 50 ms have passed it restarts it and
        /// returns true, so a coroutine yields about once per 50 ms of work. For example, calls at
        /// 10, 30 and 55 ms return false, false, true, and the next true comes 50 ms after that.
        /// </summary>
        private bool ShouldYield(Stopwatch stopwatch)
        {
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
            }

            if (stopwatch.ElapsedMilliseconds > WorkTimeBudgetPerFrame)
            {
                stopwatch.Restart();
                return true;
            }

            return false;
        }

        private void HandleRemoteConfigChanged()
        {
            CreateSettings(_defaultJson);
        }

        /// <summary>
        /// Remote "rmg-settings" overrides the default JSON; an absent key yields an empty object
        /// and so no change. Union array handling appends remote array items that the default array
        /// does not already contain, rather than replacing the array.
        /// </summary>
        private void CreateSettings(string defaultJson)
        {
            var defaultRmgSettingsJson = JObject.Parse(defaultJson);
            var remoteJson = JObject.Parse(_remoteConfigProvider.GetJson("rmg-settings", "{}"));

            // merge them
            var mergeSettings = new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Union
            };
            defaultRmgSettingsJson.Merge(remoteJson, mergeSettings);
            _settings = defaultRmgSettingsJson.ToObject<MapGeneratorSettings>();
        }

        /// <summary>
        /// The returned Async completes when the provider reports that its reload finished. Any
        /// OnChanged it raises rebuilds _settings before Generate continues.
        /// </summary>
        private Async ReloadRemoteSettings()
        {
            var async = new Async();

            _remoteConfigProvider.Reload(() =>
            {
                async.Complete();
            });

            return async;
        }

        /// <summary>
        /// All work happens after the remote reload. Each call resets the shared fields, and the
        /// returned Async completes only when the last queued coroutine has run. A second call
        /// before the first completes would overwrite the same fields.
        /// </summary>
        public Async<AsyncResponse<MapFormat>> Generate(uint seed, IRandomMapGeneratorLayout layout, int subLayout, AdventureWinCondition[] winConditions, 
            IRandomMapGeneratorBlueprint blueprint, FactionTypes[] playerFactions)
        {
            var async = new Async<AsyncResponse<MapFormat>>();

            ReloadRemoteSettings().Wait(() =>
            {
                // The seed is unsigned, so this only changes 0, which becomes 1.
                if (seed <= 0)
                    seed = 1;

                _seed = seed;
                _random = new Random(seed);

                _playerFactions = playerFactions;

                _map = null;
                _provider = null;

                // A negative sublayout asks for a random pick. Either path returns a forced
                // sublayout first if the layout has one.
                _selectedSublayout = subLayout <= -1 ? PickRandomSubLayout(layout) : GetSubLayout(layout, subLayout);

                _hostileRestrictions = layout.hostileRestrictions;
                _competitiveGroupedRegions = layout.competitiveGroupedRegions;

                _generator = new global::Fennelia.MapGenerator.RandomMapGenerator(seed, _selectedSublayout.layout.size, 7, _selectedSublayout.layout, default, _settings, EnumArrayToIntArray(winConditions));
                _blueprint = blueprint;

                _log.Info($"Random Map Generator - {layout.identifier}/{_selectedSublayout?.name} ({layout.version}) - {_blueprint?.identifier} ({_blueprint?.version})", LogCategory.ClientAndServer);

                // The output map is square with side equal to the larger generator dimension. The
                // translator and scratch buffer use that side, while reads from generator arrays
                // go through the generator's own translator.
                var maxSize = math.max(_generator.Result.size.x, _generator.Result.size.y);

                _mapTranslator = new Translator()
                {
                    size = new int2(maxSize, maxSize)
                };

                _operationsArray = new NativeArray<int2>(maxSize, Allocator.Persistent);

                // Runs in this order. CreateMap must precede every step touching _map or
                // _freedomChecker. Buildings, hostiles and portals are placed before
                // GatherSpawnPoints, and region content comes after it because it needs the spawn
                // point manager. FixZeroType runs last so any type left at 0 by earlier passes
                // ends as 1.
                _asyncTaskProcessor.Process(
                    new IEnumerator[]
                    {
                        _generator.Generate(),
                        CreateMap(layout.identifier),
                        FillEmpty(),
                        FillRegions(),
                        AddRandomLandMassToAllSpawnPoints(),
                        FillEdges(),
                        CreateRoadsAndPaths(),
                        ClearAreaAroundSpawnPoint(),
                        BeautifyMap(),
                        ClearWater(),
                        PatchRoads(),
                        PlacePrimaryBuildings(),
                        PlaceHostiles(),
                        PlacePortals(),
                        GatherSpawnPoints(),
                        CreateGroupRegions(),
                        CreateSingleRegions(),
                        ClearRoadsFromObstructions(),
                        ValidateGamemode(winConditions),
                        FillEmptySpaces(),
                        HandleSeed(_seed),
                        FixZeroType()
                    },
                    () =>
                    {
                        //Quick and dirty to fix image bug before proper map image previews
                        var minimapGenerator = new MinimapGenerator(_mapTranslator.size, _minimapProvider);
                        // Rendered from the finished map through _minimapProvider, which reads
                        // _map via GetMap. A falsy texture leaves the map without an image.
                        var texture = minimapGenerator.Generate();
                        _map.Metadata.Image = texture ? new AdventureMapFormatImage(texture, AdventureMapFormatImage.ImageType.PNG) : null;

                        minimapGenerator.Dispose();

                        // Releases native and disposable resources and nulls the fields, so a
                        // later Dispose skips what is already gone.
                        _generator.Dispose();
                        _generator = null;
                        _operationsArray.Dispose();
                        _freedomChecker.Dispose();
                        _freedomChecker = null;
                        _spawnPointManager.Dispose();
                        _spawnPointManager = null;

                        _map.Metadata.ApplicationVersion = Application.version;
                        async.Complete(new AsyncResponse<MapFormat>(true, _map, string.Empty));
                    });
            });

            return async;
        }

        /// <summary>
        /// A forced sublayout always wins. Otherwise each sublayout is equally likely, drawn from
        /// the freshly seeded _random, so the choice repeats for the same seed.
        /// </summary>
        private RandomMapGeneratorLayoutContainer PickRandomSubLayout(IRandomMapGeneratorLayout layout)
        {
            var forcedLayout = layout.layouts.FirstOrDefault(x => x.isForced);
            if (forcedLayout != null)
                return forcedLayout;

            var index = _random.NextInt(0, layout.layouts.Length);
            return layout.layouts[index];
        }

        /// <summary>
        /// Out-of-range indices are clamped. With three sublayouts, index 5 picks the third and a
        /// negative index picks the first.
        /// </summary>
        private RandomMapGeneratorLayoutContainer GetSubLayout(IRandomMapGeneratorLayout layout, int subLayout)
        {
            var forcedLayout = layout.layouts.FirstOrDefault(x => x.isForced);
            if (forcedLayout != null)
                return forcedLayout;

            var index = subLayout;
            if (subLayout >= layout.layouts.Length)
                index = layout.layouts.Length - 1;

            if (subLayout < 0)
                index = 0;

            return layout.layouts[index];
        }

        /// <summary>
        /// Resolves the layout by name and the blueprint that the layout names, then defers to the
        /// full overload.
        /// </summary>
        public Async<AsyncResponse<MapFormat>> Generate(uint seed, string layoutName, int sublayout, AdventureWinCondition[] winConditions, FactionTypes[] playerFactions)
        {
            var layout = _layoutManifest.GetByName(layoutName);
            var blueprint = _blueprintManifest.GetByName(layout.blueprint);
            return Generate(seed, layout, sublayout, winConditions, blueprint, playerFactions);
        }

        public MapFormat.AdventureMapMetadata GenerateMetadata(string layoutName)
        {
            return GenerateMetadata(layoutName, true, int2.zero);
        }

        /// <summary>
        /// A zero size vector falls back to a square of the layout's size. Info reads the sublayout
        /// and blueprint of the most recent Generate, and the null-conditional operators leave
        /// those parts empty before the first run.
        /// </summary>
        private MapFormat.AdventureMapMetadata GenerateMetadata(string layoutName, bool generateLayoutMinimap, int2 size)
        {
            var layout = _layoutManifest.GetByName(layoutName);
            var selectedLayout = layout.layouts[0];

            var metadata = new MapFormat.AdventureMapMetadata
            {
                // || is in case the math.length and the actual layout.size it set to smaller than 0
                Size = math.length(size) <= 0 ? new Vector2Int((int)layout.size, (int)layout.size) : size.ToVector2Int(),
                HumanPlayers = layout.playerCount,
                WinConditions = layout.winConditions,
                PathName = layout.name,
                Name = _localizationHandler.TryGetText(layout.name, layout.name),
                Description = _localizationHandler.TryGetText(layout.description, layout.description),
                Info = $"{layout.identifier}/{_selectedSublayout?.name} ({layout.version}) - {_blueprint?.identifier} ({_blueprint?.version})",
                CustomWinText = layout.customWinText,
                CustomLoseText = layout.customLoseText,
                GameConfig = layout.gameConfig,
                IsRandomlyGenerated = true,
                AtmosphereCondition = layout.atmosphereConditions.Random(),
                TypeOfMusic = layout.musicTypes.Random(),
                Layouts = layout.layouts,
                FightOrFlightFleeingEnabled = layout.fightOrFlightFleeingEnabled,
                FightOrFlightJoiningEnabled = layout.fightOrFlightJoiningEnabled
            };

            // Only the public overload renders the layout preview. CreateMap passes false because
            // the finished map gets its own minimap image at completion.
            if (generateLayoutMinimap)
            {
                var texture = _layoutMinimapGenerator.Generate(selectedLayout.layout);

                metadata.Image = new AdventureMapFormatImage(texture, AdventureMapFormatImage.ImageType.JPG);
            }

            return metadata;
        }

        public Texture GenerateMinimap(MapGeneratorLayout layout)
        {
            return _layoutMinimapGenerator.Generate(layout);
        }

        /// <summary>
        /// Lists every registered layout as a random-map entry. The content profile is Member when
        /// the "enableRandomlyGeneratedMaps" flag is true and VIP otherwise, the sublayout is -1 so
        /// Generate picks one, and only the first win condition is offered.
        /// </summary>
        public Async<MapProviderData[]> GetAllRandomMapsData()
        {
            _gameConfig.TryGetValue<bool>("enableRandomlyGeneratedMaps", out var isRandomlyGeneratedMapsEnabled, false);

            return Async<MapProviderData[]>.MakePrecompleted(_layoutManifest.GetAll().Select(x => new MapProviderData
            {
                randomGeneratorLayout = x.identifier,
                type = MapProviderType.Random,
                name = _localizationHandler.TryGetText(x.name, x.name),
                contentProfile = isRandomlyGeneratedMapsEnabled ? ContentProfileType.Member : ContentProfileType.VIP,
                randomGeneratorSublayout = -1,
                randomGeneratorWinConditions = GetFirstWinCondition(x.winConditions),
                modIdentifier = x.modServiceIdentifier,
                latestVersion = x.latestRegisteredVersion
            }).ToArray());
        }

        /// <summary>
        /// Allocates the output map at the translator's square size, with blueprint starting
        /// resources. It also creates the cartography provider used for stamps and the freedom
        /// checker that every later placement consults.
        /// </summary>
        private IEnumerator CreateMap(string layoutName)
        {
            _map = new MapFormat(_mapTranslator.size.x, _mapTranslator.size.y)
            {
                Metadata = GenerateMetadata(layoutName, false, _mapTranslator.size),
                Contents = { StartingResources = _blueprint.startingResources }
            };

            _provider = new RandomMapCartographyProvider(_map);
            _freedomChecker = new FreedomChecker(_cartographyManifest, _mapTranslator, _map);
            
            yield return null;
        }

        public MapFormat GetMap()
        {
            return _map;
        }

        /// <summary>
        /// Maps here come only from generation, so external replacement is rejected.
        /// </summary>
        public void ReplaceMap(MapFormat map, bool silent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each release checks for null or creation first, so this works whether or not a
        /// generation has finished. It also detaches the remote config handler registered in the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            _generator?.Dispose();
            if (_operationsArray.IsCreated)
                _operationsArray.Dispose();
            _spawnPointManager?.Dispose();
            _freedomChecker?.Dispose();
            _remoteConfigProvider.OnChanged -= HandleRemoteConfigChanged;
        }

        /// <summary>
        /// For each origin whose region metadata lists primary buildings, picks one with the
        /// generator's translator random rather than _random. The building is centred on the
        /// origin, and either claimed for its player or guarded by a hostile.
        /// </summary>
        private IEnumerator PlacePrimaryBuildings()
        {
            var playerWielder = new List<int>();
            var stopwatch = new Stopwatch();

            for (int i = 0; i < _generator.Result.origins.Length; i++)
            {
                var origin = _generator.Result.origins[i];

                if (!_selectedSublayout.TryGetMetadata(origin.region, out var metadata))
                    continue;

                if (metadata.primaryBuilding == null || metadata.primaryBuilding.Length == 0)
                    continue;

                var index = _generator.translator.random.NextInt(0, metadata.primaryBuilding.Length);
                var mapEntity = metadata.primaryBuilding[index];

                var offset = int2.zero;
                var innerBlueprint = _mapEntityManifest.GetBlueprint((ushort)mapEntity);

                if (innerBlueprint.TryGetComponentBlueprint<LocationComponent>(out var locationComponent))
                {
                    // Footprint extent is the largest local blocking x and y. Half of it shifts
                    // the anchor so the footprint sits around the origin; for a maximum of (4, 2)
                    // the offset is (2, 1).
                    var size = new int2(
                        locationComponent.LocalBlockingPoints.Max(x => x.x),
                        locationComponent.LocalBlockingPoints.Max(x => x.y));

                    offset = size / 2;

                    if (innerBlueprint.TryGetComponentBlueprint<AgnosticTownComponent>(out var townComponent))
                    {
                        switch (townComponent.BuildingType)
                        {
                            case ConvertTownBuildingType.Town:
                                // Towns move one tile further along y, so a town with offset (2,
                                // 1) is placed at origin minus (2, 0).
                                offset -= new int2(0, 1);
                                break;
                            case ConvertTownBuildingType.SmallSettlement:
                                break;
                            case ConvertTownBuildingType.LargeSettlement:
                                break;
                        }
                    }
                }

                // Drawn from [difficulty.x, difficulty.y). A non-positive result later means the
                // unclaimed building gets no guard.
                var randomDifficulty = _random.NextInt(metadata.difficulty.x, metadata.difficulty.y);
                // Origin players are 1-based, with 0 meaning no player, so player 2 reads
                // _playerFactions[1].
                var playerFaction = origin.player == 0 ? FactionTypes.None : _playerFactions[origin.player - 1];

                CreateState(mapEntity, origin.point - offset, metadata.isClaimed, origin.player, container =>
                {
                    // A building counts as player-owned only when it has a player faction and is
                    // marked claimed. Otherwise it is treated as a neutral site that may get a
                    // guard.
                    if (playerFaction != FactionTypes.None && metadata.isClaimed)
                    {
                        // Only the first claimed building with build sites per player gets a Camp,
                        // placed offset.y + 1 tiles toward lower y from the origin.
                        if (!playerWielder.Contains(origin.player) && container.HasComponentData<HasBuildSitesComponentOverridableData>())
                        {
                            CreateState(AdventureMapEntities.Camp, origin.point - new int2(0, offset.y + 1), true, origin.player);
                            playerWielder.Add(origin.player);
                        }

                        if (container.TryGetComponentData<AgnosticTownComponentOverridableData>(out var townComponent) && townComponent != null)
                        {
                            // Team ids are 0-based, so player 1 becomes team 0.
                            townComponent.StartingTeam.SetTeamId(origin.player - 1);
                        }
                    }
                    else
                    {
                        if (randomDifficulty <= 0)
                            return;

                        // The guard stands one row past the footprint edge on the same side as the
                        // camp, ignoring soft blocks.
                        TryCreateHostile(randomDifficulty, origin.point - new int2(0, offset.y + 1), metadata.guardTier, true);
                    }
                });

                if (ShouldYield(stopwatch))
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Built after buildings, hostiles and portals exist and before the region steps that
        /// request spawn points from it.
        /// </summary>
        private IEnumerator GatherSpawnPoints()
        {
            _spawnPointManager = new SpawnPointManager(_generator.Result, _freedomChecker, _mapTranslator);
            yield return null;
        }

        private IEnumerator PlaceHostiles()
        {
            var stopwatch = new Stopwatch();

            for (int i = 0; i < _generator.Result.guards.Length; i++)
            {
                var guard = _generator.Result.guards[i];

                // Valid guards clear decorations in radius 1 so the hostile has room. Invalid
                // guard points clear radius 3 and place nothing.
                DrawCircle(guard.point, guard.isValidGuard ? 1 : 3, index =>
                {
                    _map.Contents.DecorationsArray[index] = 0;
                });

                if (guard.isValidGuard)
                {
                    TryCreateHostile(guard.difficulty, guard.point, guard.guardTier, true);

                    if (ShouldYield(stopwatch))
                    {
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Each portal gets its id as a string and target ids until a -1 or eight entries. It also
        /// gets a colour and a guard one tile toward lower y.
        /// </summary>
        private IEnumerator PlacePortals()
        {
            var colorQueue = CreateColorQueue();

            foreach (var sp in _generator.Result.portalSpawnPoints)
            {
                CreateState(AdventureMapEntities.Portal, sp.point, false, 0, container =>
                {
                    if (container.TryGetComponentData<TeleportComponentOverridableData>(out var teleportComponent))
                    {
                        teleportComponent.Identifier = sp.id.ToString();

                        for (var i = 0; i < 8; i++)
                        {
                            if (sp.to[i] == -1)
                                break;

                            teleportComponent.Targets.Add(new TeleportReference
                            {
                                name = sp.to[i].ToString()
                            });
                        }
                    }
                    if (container.TryGetComponentData<ColorIndexComponentOverridableData>(out var colorComponent))
                    {
                        // Colours come from a queue of ten shuffled team colours. An eleventh
                        // portal starts a new shuffled queue, so colours repeat only after every
                        // colour has been used.
                        if (colorQueue.Count == 0)
                            colorQueue = CreateColorQueue();

                        colorComponent.Color = colorQueue.Dequeue();
                    }


                    // Passes false for ignoreSoftBlock, so with hostile restrictions on, a
                    // soft-blocked tile in front of the portal gets no guard.
                    TryCreateHostile(sp.difficulty, new int2(sp.point.x, sp.point.y - 1), sp.tier, false);
                });
            }

            yield return null;
        }

        /// <summary>
        /// Pairs a layout node id, used as a region id, with its group, where 0 means no group.
        /// </summary>
        private struct GroupedRegion
        {
            public int id;
            public int group;
        }

        /// <summary>
        /// Flattens top-level layout nodes and their direct children into one list. Deeper
        /// descendants are not visited.
        /// </summary>
        private List<GroupedRegion> GetAllLayoutNodes()
        {
            var allNodes = new List<GroupedRegion>();

            foreach (var node in _selectedSublayout.layout.nodes)
            {
                allNodes.Add(new GroupedRegion()
                {
                    id = node.id,
                    group = node.group
                });

                for (var j = 0; j < node.children.count; j++)
                {
                    var child = node.children[j];
                    allNodes.Add(new GroupedRegion()
                    {
                        id = child.id,
                        group = child.group
                    });
                }
            }

            return allNodes;
        }

        /// <summary>
        /// Spawns one shared set of content per group so regions in the same group get matching
        /// entities. Group 0 is skipped, and metadata comes from the first node in the group that
        /// has any.
        /// </summary>
        private IEnumerator CreateGroupRegions()
        {
            var groups = GetAllLayoutNodes().GroupBy(x => x.group, (k, v) => v.ToArray()).ToList();

            var stopwatch = new Stopwatch();

            foreach (var nodes in groups)
            {
                var groupId = nodes[0].group;
                if (groupId == 0)
                    continue;

                var metadata = nodes.Select(x =>
                {
                    _selectedSublayout.TryGetMetadata(x.id, out var theResult);
                    return theResult;
                }).FirstOrDefault(x => x != null);

                if (metadata == null)
                    continue;

                // Uses the generator's translator random, keeping region picks on a different
                // sequence from _random.
                var regionIdentifier = metadata.regionIdentifier.Random(_generator.translator.random);

                SpawnMapEntities(regionIdentifier, entry => TrySpawnSyncedMapEntityForGroup(entry, groupId));

                if (ShouldYield(stopwatch)) yield return null;
            }
        }

        /// <summary>
        /// Spawns content per region. Grouped regions are skipped when competitive, or else limited
        /// to the "default" region identifier so they do not duplicate group-synced content.
        /// </summary>
        private IEnumerator CreateSingleRegions()
        {
            var allNodes = GetAllLayoutNodes();

            var stopwatch = new Stopwatch();

            foreach (var node in allNodes)
            {
                if (!_selectedSublayout.TryGetMetadata(node.id, out var metadata))
                    continue;

                var regionIdentifier = metadata.regionIdentifier.Random(_generator.translator.random);

                if (node.group != 0)
                {
                    // A grouped region already spawns syncronized stuff appropriately.
                    if (_competitiveGroupedRegions)
                        continue;

                    // if we are not competitive we might still spawn dwellings, camps and stuff like this from a less well-thought blueprint.
                    // So we override is as "default" to make sure this is fine.
                    // but it will still spawn regular things as usual from default blueprint.
                    regionIdentifier = "default";
                }

                SpawnMapEntities(regionIdentifier, entry => TrySpawnMapEntityForRegion(entry, node.id));

                if (ShouldYield(stopwatch)) yield return null;
            }
        }

        /// <summary>
        /// Follows the region's fallback chain through at most eight regions and stops at an empty
        /// or unknown identifier. doSpawn runs iterations × entry Iterations × entry Count times
        /// per entry. For example, region iterations 2, an entry rolling 3 iterations and count 1
        /// gives 6 spawn attempts.
        /// </summary>
        private void SpawnMapEntities(string regionIdentifier, Func<RandomMapGeneratorBlueprintEntry, bool> doSpawn)
        {
            for (var fallbackIndex = 0; fallbackIndex < 8; fallbackIndex++)
            {
                if (string.IsNullOrEmpty(regionIdentifier) || !_blueprint.TryGetRegion(regionIdentifier, out var region))
                    break;

                var entries = region.entries;
                if (region.shuffle)
                    entries.Shuffle(_random);

                for (var i = 0; i < region.iterations; i++)
                {
                    foreach (var entry in region.entries)
                    {
                        var iterations = entry.Iterations.Random(_random);
                        if (iterations <= 0) continue;

                        for (var iteration = 0; iteration < iterations; iteration++)
                        {
                            var count = entry.Count.Random(_random);
                            if (count <= 0) continue;

                            for (var j = 0; j < count; j++) doSpawn(entry);
                        }
                    }
                }

                // If this doesn't have a fallback, we exit the loop after trying this first.
                regionIdentifier = region.fallback;
            }
        }

        private IEnumerator FillEmpty()
        {
            // Baseline values for every tile before the region pass overwrites them: land type 1,
            // water level 2 and a random variation from 0 to 254.
            int size = _map.Contents.TypesArray.Length;

            for (int i = 0; i < size; i++)
            {
                _map.Contents.TypesArray[i] = 1;
                _map.Contents.WaterArray[i] = 2;
                _map.Contents.VariationsArray[i] = (byte)_random.NextInt(0, 255);
            }

            yield return null;
        }

        private IEnumerator FillRegions()
        {
            var stopwatch = new Stopwatch();
            var counter = 0;
            for (int x = 0; x < _mapTranslator.size.x; x++)
            {
                for (int y = 0; y < _mapTranslator.size.y; y++)
                {
                    var srcIndex = _generator.Result.translator.PointToIndex(x, y);
                    var index = _mapTranslator.PointToIndex(x, y);

                    var region = _generator.Result.tileRegions[srcIndex];

                    // Tiles with a region id above 0 become dry playable land. Region 0 gets type
                    // 0 and water 2, and BeautifyMap later re-types those tiles.
                    _map.Contents.TypesArray[index] = region > 0 ? (byte)1 : (byte)0;
                    _map.Contents.WaterArray[index] = region > 0 ? (byte)0 : (byte)2;
                    
                    // Checks the time budget only every 65 tiles to keep stopwatch reads cheap.
                    if (++counter > 64)
                    {
                        counter = 0;
                        if (ShouldYield(stopwatch))
                        {
                            yield return null;
                        }
                    }
                }
            }

            yield return null;
        }

        private IEnumerator AddRandomLandMassToAllSpawnPoints()
        {
            for (int i = 0; i < _generator.Result.itemSpawnPoints.Length; i++)
            {
                var sp = _generator.Result.itemSpawnPoints[i];
                // NextInt's upper bound is exclusive, so [1, 2) yields radius 1. The draw reseeds
                // _random from the point.
                var randomSize = GetRandomRangeAt(sp.point, 1, 2);
                DrawCircle(sp.point, randomSize, index =>
                {
                    // Every item spawn point gets a small dry, undecorated patch before edges and
                    // noise add obstacles.
                    _map.Contents.WaterArray[index] = 0;
                    _map.Contents.DecorationsArray[index] = 0;
                });
            }

            yield return null;
        }

        private IEnumerator FillEdges()
        {
            var stopwatch = new Stopwatch();
            var counter = 0;
            int cap = _generator.Result.edges.Length;
            for (int i = 0; i < cap; i++)
            {
                var sp = _generator.Result.edges[i];

                // Edge type selects a [min, max) radius range; with a range of (0, 2) the radius
                // is 0 or 1, and radius 0 paints just the edge tile.
                var index = GetEdgeRadiusRange(sp.type);
                var randomSize = GetRandomRangeAt(sp.point, index.x, index.y);
                // Decoration ids 1 to 3, with the upper bound exclusive.
                var decoration = (byte)_random.NextInt(1, 4);

                DrawCircle(sp.point, randomSize, circleIndex =>
                {
                    _map.Contents.DecorationsArray[circleIndex] = decoration;
                });

                if (++counter > 64)
                {
                    counter = 0;
                    if (ShouldYield(stopwatch))
                    {
                        yield return null;
                    }
                }
            }

            yield return null;
        }

        private IEnumerator ClearAreaAroundSpawnPoint()
        {
            for (int i = 0; i < _generator.Result.itemSpawnPoints.Length; i++)
            {
                var spawnPoint = _generator.Result.itemSpawnPoints[i];
                var index = _generator.translator.PointToIndex(spawnPoint.point.x, spawnPoint.point.y);

                // Only spawn points that ended up decorated clear their radius-1 surroundings.
                if (_map.Contents.DecorationsArray[index] == 0)
                    continue;

                DrawCircle(spawnPoint.point, 1, circleIndex =>
                {
                    _map.Contents.DecorationsArray[circleIndex] = 0;
                });
            }

            yield return null;
        }

        private IEnumerator CreateRoadsAndPaths()
        {
            var stopwatch = new Stopwatch();
            var counter = 0;
            for (var i = 0; i < _generator.Result.roads.Length; i++)
            {
                var road = _generator.Result.roads[i];
                // Road types are copied by generator road index straight into the map's road
                // array.
                if (road.type > RoadType.None)
                    _map.Contents.RoadsArray[i] = (byte)road.type;

                // This is not very good but something we can make it more good if needed.. maybe?
                if (road.type != null)
                {
                    var point = _mapTranslator.IndexToPoint(i);

                    // Be generous, there might be roads that are in the 2 distance that we want to check that our road isnt overlapping
                    var cornerPoints = GetPointsInBoundingBox(point, 1);
                    cornerPoints.AddRange(GetPointsInBoundingBox(point, 2));

                    foreach (var aPoint in cornerPoints)
                    {
                        var index = _mapTranslator.PointToIndex(aPoint.x, aPoint.y);
                        if (_map.Contents.DecorationsArray[index] > 0 || _map.Contents.WaterArray[index] > 0)
                        {
                            _freedomChecker.SoftBlock(i);
                            break;
                        }
                    }
                }

                if (++counter > 128)
                {
                    counter = 0;
                    if (ShouldYield(stopwatch))
                    {
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// A road tile with exactly one road tile among its eight neighbours is a loose end. It is
        /// joined, where possible, to a different road 2 to 4 tiles away using its own road value.
        /// </summary>
        private IEnumerator PatchRoads()
        {
            var stopwatch = new Stopwatch();

            for (var index = 0; index < _map.Contents.RoadsArray.Length; index++)
            {
                var roadValue = _map.Contents.RoadsArray[index];

                if (roadValue <= 0)
                    continue;

                var point = _mapTranslator.IndexToPoint(index);

                var outline = GetPointsInBoundingBoxOutline(point, 1);

                var roadCount = 0;

                foreach (var somePoint in outline)
                {
                    var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                    if (_map.Contents.RoadsArray[roadIndex] <= 0)
                        continue;
                    roadCount++;

                    // Counting stops at two, since any count above one means the tile is not a
                    // loose end.
                    if (roadCount.Equals(2))
                        break;
                }

                if (roadCount.Equals(1)
                    && TryFindRoadConnectionPath(point, 2, 4, out var path))
                {
                    foreach (var somePoint in path)
                    {
                        var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                        _map.Contents.RoadsArray[roadIndex] = roadValue;
                    }
                }

                if (ShouldYield(stopwatch))
                {
                    yield return null;
                }
            }
        }

        private IEnumerator ClearRoadsFromObstructions()
        {
            var stopwatch = new Stopwatch();

            // roads resulting from tile regions
            for (var index = 0; index < _map.Contents.RoadsArray.Length; index++)
            {
                if (_map.Contents.RoadsArray[index] > 0)
                {
                    // Clears decorations and water within radius 1 of every road tile, so roads
                    // laid by the earlier steps stay passable.
                    DrawCircle(_mapTranslator.IndexToPoint(index), 1, circleIndex =>
                    {
                        _map.Contents.DecorationsArray[circleIndex] = 0;
                        _map.Contents.StandaloneDecorationsArray[circleIndex] = 0;
                        _map.Contents.WaterArray[circleIndex] = 0;
                    });

                    if (ShouldYield(stopwatch))
                    {
                        yield return null;
                    }
                }
            }

            // roads resulting from path nodes
            int counter = 0;
            for (var index = 0; index < _generator.Result.roads.Length; index++)
            {
                var type = _generator.Result.roads[index].type;

                if (type == RoadType.None)
                {
                    DrawCircle(_mapTranslator.IndexToPoint(index), 1, circleIndex =>
                    {
                        _map.Contents.DecorationsArray[circleIndex] = 0;
                        _map.Contents.StandaloneDecorationsArray[circleIndex] = 0;
                        _map.Contents.WaterArray[circleIndex] = 0;
                    });

                    // Checks the time budget only after every 129 matching tiles.
                    if (++counter > 128)
                    {
                        counter = 0;
                        if (ShouldYield(stopwatch))
                        {
                            yield return null;
                        }
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Runs as the final step so every tile ends with a non-zero type.
        /// </summary>
        private IEnumerator FixZeroType()
        {
            var size = _map.Contents.TypesArray.Length;

            for (var i = 0; i < size; i++)
            {
                // Data validation
                if (_map.Contents.TypesArray[i] == 0)
                {
                    _map.Contents.TypesArray[i] = 1;
                }
            }

            yield return null;
        }

        /// <summary>
        /// Per-tile value handed to ApplyNoise callbacks: the map index, whether the tile lies in a
        /// generator region, and the remapped noise.
        /// </summary>
        private struct NoisePayload
        {
            public int index;
            public bool isPlayableArea;
            public float noiseValue;
        }

        /// <summary>
        /// Visits every tile with value 1 - clamp((cnoise(p / size) + offset) × strength, 0, 1).
        /// Larger sizes give broader features. For example, cnoise 0.2 with offset 0.33 and
        /// strength 1.1 gives 0.583 inside the clamp and 0.417 out. Each call draws a fresh offset
        /// of up to 100 from _random.
        /// </summary>
        private void ApplyNoise(float size, float strength, float offset, Action<NoisePayload> callback)
        {
            var randomNoiseOffset = _random.NextFloat2() * 100;
            for (int x = 0; x < _mapTranslator.size.x; x++)
            {
                for (int y = 0; y < _mapTranslator.size.y; y++)
                {
                    var index = _mapTranslator.PointToIndex(x, y);
                    var srcIndex = _generator.Result.translator.PointToIndex(x, y);
                    var isPlayableArea = _generator.Result.tileRegions[srcIndex] > 0;

                    var noiseValue = 1f - math.clamp((noise.cnoise((new float2(x, y) + randomNoiseOffset) / size) + offset) * strength, 0, 1);
                    callback.Invoke(new NoisePayload
                    {
                        index = index,
                        isPlayableArea = isPlayableArea,
                        noiseValue = noiseValue
                    });
                }
            }
        }

        private float mapSizeModifier => _map.Contents.ThemesArray.Length / (59 * 59F);


        private IEnumerator BeautifyMap()
        {
            // Feature size grows with map width. A width of 128 gives 0.75 + 2.25 × 128/255 ≈
            // 1.88.
            var sizeMod = math.lerp(0.75F, 3F, _map.Metadata.Size.x / 255F);

            // Faction.. gets a bit complicated here
            var allFactions = _factionLookup.GetPlayableFactions();

            // Neutral picks are swapped for a random playable faction. Duplicates and None are
            // then removed, so the list holds each distinct faction in play once.
            var chosenFactions = _playerFactions.Take(_map.Metadata.GetTotalPlayerCount()).Select(x =>
            {
                if (x != FactionTypes.Neutral)
                    return x;

                allFactions.Shuffle(_random);
                return allFactions[0];
            }).Distinct().ToList();

            chosenFactions.Remove(FactionTypes.None);

            chosenFactions.Shuffle(_random);

            var firstFaction = chosenFactions.First();
            chosenFactions.Remove(firstFaction);

            // The first shuffled faction themes the whole map. Themes are stored as FactionIndex -
            // 1, which GetRandomFaction reverses by adding 1.
            var groundThemeByte = (byte)(new FactionReference(firstFaction).FactionIndex - 1);
            for (int i = 0; i < _map.Contents.ThemesArray.Length; i++)
            {
                _map.Contents.ThemesArray[i] = groundThemeByte;
            }

            for (var j = 0; j < chosenFactions.Count; j++)
            {
                var faction = chosenFactions[j];
                var factionByte = (byte)(new FactionReference(faction).FactionIndex - 1);

                if (faction == firstFaction)
                    continue;

                // Apply faction specific offset noise
                ApplyNoise(size: 15 * sizeMod, strength: 1, offset: 0, payload =>
                {
                    // Each further faction paints its theme where its own noise is at most 0.7.
                    // Later factions overwrite earlier ones where their patches overlap.
                    if (payload.noiseValue > 0.7)
                        return;

                    _map.Contents.ThemesArray[payload.index] = factionByte;
                });
            }

            yield return null;

            ApplyNoise(size: 15 * sizeMod, strength: 1.1F, offset: 0.33F, payload =>
            {
                if (!payload.isPlayableArea)
                {
                    // Non-region tiles get type 1 to 4 from the noise. Their water level steps
                    // from 2 below 0.1, to 1 below 0.2, to 3 below 0.35, and to 0 above that.
                    _map.Contents.TypesArray[payload.index] = (byte)(1 + (int)math.round(payload.noiseValue * 3));
                    if (payload.noiseValue < 0.1F)
                        _map.Contents.WaterArray[payload.index] = 2;
                    else if (payload.noiseValue < 0.2F)
                        _map.Contents.WaterArray[payload.index] = 1;
                    else if (payload.noiseValue < 0.35F)
                        _map.Contents.WaterArray[payload.index] = 3;
                    else
                        _map.Contents.WaterArray[payload.index] = 0;
                }

                // Region tiles are only re-decorated where a decoration already exists. Above 0.45
                // the decoration becomes 1 below 0.8 and 3 at or above it.
                if (payload.isPlayableArea && _map.Contents.DecorationsArray[payload.index] == 0)
                    return;

                if (payload.noiseValue <= 0.45F)
                    return;

                if (payload.noiseValue < 0.8F)
                {
                    _map.Contents.DecorationsArray[payload.index] = (byte)1;
                }
                else
                    _map.Contents.DecorationsArray[payload.index] = (byte)3;
            });

            yield return null;

            ApplyNoise(size: 8 * sizeMod, strength: 1, offset: 0, payload =>
            {
                if (payload.noiseValue > 0.75F)
                    return;

                // A finer noise turns some decoration 1 into 2 where the noise is at most 0.75, so
                // only tiles already holding 1 change.
                if (_map.Contents.DecorationsArray[payload.index] != (byte)1)
                    return;

                _map.Contents.DecorationsArray[payload.index] = (byte)2;
            });

            yield return null;

            ApplyNoise(size: 12 * sizeMod, strength: 1.2F, offset: 0.8F, payload =>
            {
                if (!payload.isPlayableArea)
                    return;

                // Inverts the noise and maps it to type 1 to 3 on region tiles. A noise of 0.3
                // inverts to 0.7, rounds from 1.4 to 1 and gives type 2.
                var noiseValue = 1F - math.clamp(payload.noiseValue, 0f, 1);
                _map.Contents.TypesArray[payload.index] = (byte)(1 + (int)math.round(noiseValue * 2));
            });

            yield return null;

            ApplyNoise(size: 5 * sizeMod, strength: 1, offset: 0.0F, payload =>
            {
                if (!payload.isPlayableArea)
                    return;

                if (payload.noiseValue >= 0.5F)
                    return;

                var origType = _map.Contents.TypesArray[payload.index];

                // Bumps the type by one, capped at 4, where this fine noise is below 0.5.
                var nextType = (byte)math.min(origType + 1, 4);
                _map.Contents.TypesArray[payload.index] = nextType;
            });
        }

        /// <summary>
        /// Removes both decoration layers from every tile with any water.
        /// </summary>
        private IEnumerator ClearWater()
        {
            for (int x = 0; x < _mapTranslator.size.x; x++)
            {
                for (int y = 0; y < _mapTranslator.size.y; y++)
                {
                    var index = _mapTranslator.PointToIndex(x, y);
                    if (_map.Contents.WaterArray[index] <= 0)
                        continue;

                    _map.Contents.DecorationsArray[index] = 0;
                    _map.Contents.StandaloneDecorationsArray[index] = 0;
                }
            }

            yield return null;
        }

        private IEnumerator ValidateGamemode(AdventureWinCondition[] winConditions)
        {
            // Adds any win-condition entity that the map lacks, placing it at the free tile
            // nearest the map centre. A continue inside the switch moves on to the next win
            // condition.
            foreach (var winCondition in winConditions)
            {
                switch (winCondition)
                {
                    case AdventureWinCondition.Beacons:
                        if (_gamemodeEntities.Contains(AdventureMapEntities.GoldMine))
                            continue;

                        int2 middle = FindNearestUnclaimedPoint((int)(_mapTranslator.size.x * 0.5f), (int)(_mapTranslator.size.y * 0.5f));
                        CreateState(AdventureMapEntities.GoldMine, middle);
                        break;
                    case AdventureWinCondition.FindTheEntity:
                        if (_gamemodeEntities.Contains(AdventureMapEntities.RandomDropLocation))
                            continue;

                        int2 middle2 = FindNearestUnclaimedPoint((int)(_mapTranslator.size.x * 0.5f), (int)(_mapTranslator.size.y * 0.5f));
                        CreateState(AdventureMapEntities.RandomDropLocation, middle2);
                        break;
                }
            }

            // Cleared because the set only serves this check.
            _gamemodeEntities.Clear();

            yield return null;
        }

        /// <summary>
        /// Walks a square spiral outward from the start: legs of 1, 1, 2, 2, 3, 3 tiles turning up,
        /// right, down and left. From (10, 10) it visits (10, 11), (11, 11), (11, 10), (11, 9),
        /// (10, 9) and so on. The start tile itself is never tested.
        /// </summary>
        private int2 FindNearestUnclaimedPoint(int startX, int startY)
        {
            int[] dx = { 0, 1, 0, -1 };
            int[] dy = { 1, 0, -1, 0 };

            int x = startX;
            int y = startY;
            int direction = 0;
            int stepSize = 1;
            int stepsTaken = 0;

            while (stepsTaken < _mapTranslator.size.x * _mapTranslator.size.y)
            {
                // Move in the current direction
                x += dx[direction];
                y += dy[direction];
                stepsTaken++;

                // Check if the current point is valid and unclaimed
                if (IsValidPointAndUnclaimed(x, y))
                {
                    return new int2(x, y);
                }

                // Change direction if we've completed the current step size in this direction
                if (stepsTaken == stepSize)
                {
                    direction = (direction + 1) % 4;
                    stepsTaken = 0;

                    // Increase the step size every two direction changes
                    if (direction % 2 == 0)
                    {
                        stepSize++;
                    }
                }
            }

            return int2.zero;
        }

        /// <summary>
        /// Out-of-map coordinates are rejected before they reach the freedom checker.
        /// </summary>
        private bool IsValidPointAndUnclaimed(int x, int y)
        {
            // Check if the point is within the map bounds
            if (x < 0 || x >= _mapTranslator.size.x || y < 0 || y >= _mapTranslator.size.y)
            {
                return false;
            }

            // Check if the spot is clear from other entities
            var index = _mapTranslator.PointToIndex(x, y);
            return _freedomChecker.IsFree(index, false);
        }

        private IEnumerator FillEmptySpaces()
        {
            var size = _mapTranslator.size.x * _mapTranslator.size.y;
            HashSet<int2> freePoints = new();

            var stopwatch = new Stopwatch();

            // Skips the first and last two rows of the map. Candidates are free tiles whose eight
            // neighbours are all free.
            for (int i = _mapTranslator.size.x * 2; i < size - _mapTranslator.size.x * 2; i++)
            {
                if (ShouldYield(stopwatch))
                    yield return null;

                if (!_freedomChecker.IsFree(i, false)) 
                    continue;

                var point = _mapTranslator.IndexToPoint(i);
                var outline = GetPointsInBoundingBoxOutline(point, 1);
                var isFullOutlineFree = true;
                foreach (var p in outline)
                {
                    if (!_freedomChecker.IsFree(p, false))
                    {
                        isFullOutlineFree = false;
                        break;
                    }
                }

                if (isFullOutlineFree)
                    freePoints.Add(point);
            }

            foreach (var point in freePoints)
            {
                // Eight points two tiles away are shuffled, and the loop tests only the first
                // five. A candidate gets decoration 1 or 2 only when all five are free.
                List<int2> directions = new()
                {
                    point + new int2(0, 2),
                    point + new int2(0, -2),
                    point + new int2(2, 0),
                    point + new int2(-2, 0),
                    point + new int2(2, 2),
                    point + new int2(-2, -2),
                    point + new int2(2, -2),
                    point + new int2(-2, 2)
                };

                directions.Shuffle(_random);

                bool isValid = true;
                for (int i = 0; i < directions.Count - 3; i++)
                {
                    var dir = directions[i];

                    if (!_freedomChecker.IsFree(dir, false))
                    {
                        isValid = false;
                        break;
                    }
                }

                if (isValid)
                    _map.Contents.DecorationsArray[_mapTranslator.PointToIndex(point.x, point.y)] = (byte)_random.NextInt(1, 3);
            }

            yield return null;
        }

        private IEnumerator HandleSeed(uint seed)
        {
            // Only these seeds add extra content. Any other seed leaves the map unchanged.
            var specialSeeds = new uint[] { 666, 9001, 1337, 1234567890, 7777, 42, 451, 19900330, 66 };
            if (!specialSeeds.Contains(seed))
                yield break;

            var stopwatch = new Stopwatch();

            for (int index = 0; index < _map.Contents.RoadsArray.Length; index++)
            {
                if (ShouldYield(stopwatch))
                {
                    yield return null;
                }

                // On every fifth road index not already blocked by an object, places the creature
                // chosen by the seed below.
                if (index % 5 != 0 || _map.Contents.RoadsArray[index] <= 0 || _freedomChecker.IsBlockedByObject(index))
                    continue;

                switch (seed)
                {
                    case 666:
                        SpawnEntityAtIndex(AdventureMapEntities.Wolf, index);
                        break;
                    case 9001:
                        SpawnEntityAtIndex(AdventureMapEntities.Ogre, index);
                        break;
                    case 1337:
                        SpawnEntityAtIndex(AdventureMapEntities.Rakehell, index);
                        break;
                    case 1234567890:
                        SpawnEntityAtIndex(AdventureMapEntities.Wisp, index);
                        break;
                    case 7777:
                        SpawnEntityAtIndex(AdventureMapEntities.Basilisk, index);
                        break;
                    case 42:
                        SpawnEntityAtIndex(AdventureMapEntities.Rhalkus, index);
                        break;
                    case 451:
                        SpawnEntityAtIndex(AdventureMapEntities.Hydra, index);
                        break;
                    case 19900330:
                        SpawnEntityAtIndex(AdventureMapEntities.Knight, index);
                        break;
                    case 66:
                        SpawnEntityAtIndex(AdventureMapEntities.Angel, index);
                        break;
                }
            }

            yield return null;
        }

        /// <summary>
        /// Hashes the point into a fixed value with integer multiply and xor-shift steps, which
        /// wrap on overflow in unchecked C#. Adding the map seed makes the result depend only on
        /// the seed and the point.
        /// </summary>
        private uint GetRandomSeedAt(int2 point)
        {
            // Following example in https://stackoverflow.com/a/17479300
            var x = (int)((uint)(289374 + point.x * 374761393 + point.y * 668265263));
            x = (x ^ (x >> 13)) * 1274126177;
            var hash = (uint)(x ^ (x >> 16));
            return _seed + hash;
        }

        /// <summary>
        /// The value repeats for the same seed and point regardless of earlier draws. Because
        /// _random itself is reseeded, later draws from it continue from this state.
        /// </summary>
        private int GetRandomRangeAt(int2 point, int min, int max)
        {
            var seedAtPoint = GetRandomSeedAt(point);

            _random.InitState(seedAtPoint);
            return _random.NextInt(min, max);
        }

        /// <summary>
        /// Radius 0 or less touches just the centre tile. Otherwise the translator writes the
        /// circle's points into the shared buffer and the callback gets each point's index.
        /// </summary>
        private void DrawCircle(int2 point, int radius, Action<int> callback)
        {
            if (radius <= 0)
            {
                callback.Invoke(_mapTranslator.PointToIndex(point.x, point.y));
                return;
            }

            _mapTranslator.PointsInCircle(point, radius, _operationsArray, out var count);

            for (int i = 0; i < count; i++)
            {
                var aPoint = _operationsArray[i];
                var index = _mapTranslator.PointToIndex(aPoint.x, aPoint.y);
                callback.Invoke(index);
            }
        }

        private bool TrySpawnMapEntityForRegion(RandomMapGeneratorBlueprintEntry entry, int regionId, Action<MapEntityContainer> setupCallback = null)
        {
            // Distance is uniform in [distance.x, distance.y). The pickup flag is true when any
            // listed object is not a pickup, and both are handed to the spawn point manager.
            var distance = _random.NextFloat(entry.distance.x, entry.distance.y);
            bool shouldIgnorePickups = entry.objects.Any(entity => !EntityIsPickup(entity));

            if (!_spawnPointManager.TryGetForRegion(_freedomChecker, shouldIgnorePickups, entry.SearchDirection, regionId, out var spawnPoint, distance, entry.location,
                    entry.direction))
                return false;

            SpawnMapEntity(new[] { spawnPoint }, setupCallback, entry);
            return true;
        }

        /// <summary>
        /// Asks for one spawn point per region in the group and places matching entities on all of
        /// them.
        /// </summary>
        private bool TrySpawnSyncedMapEntityForGroup(RandomMapGeneratorBlueprintEntry entry, int group, Action<MapEntityContainer> setupCallback = null)
        {
            var distance = _random.NextFloat(entry.distance.x, entry.distance.y);
            bool shouldIgnorePickups = entry.objects.Any(entity => !EntityIsPickup(entity));

            if (!_spawnPointManager.TryGetForGroupRegion(_freedomChecker, shouldIgnorePickups, entry.SearchDirection, group, out var spawnPoints, distance, entry.location, entry.direction))
                return false;

            SpawnSyncedMapEntities(entry, spawnPoints, setupCallback);
            return true;
        }

        /// <summary>
        /// One pending placement in a synced group, filled before anything is created so a guard
        /// decision can cover the whole group.
        /// </summary>
        public struct SpawnData
        {
            public bool CanSpawnHostile;
            public AdventureMapEntities MapEntityId;
            public int2 Point;
            public byte Player;
            public bool IsClaimed;
            public bool AllowToSpawnOnRoads;
            public float DifficultyModifer;
        }

        /// <summary>
        /// The gold value, guard roll and child selection are drawn once and shared by every point
        /// in the group, so grouped regions receive equal content. Each point gets the first object
        /// after shuffling, and "Random" entries reshuffle between points.
        /// </summary>
        private void SpawnSyncedMapEntities(RandomMapGeneratorBlueprintEntry entry, IReadOnlyList<ItemSpawnPoint> spawnPoints, Action<MapEntityContainer> setupCallback)
        {
            var mapEntities = entry.objects;
            mapEntities.Shuffle(_random);

            // The prepended sentinels let Min and Max return the lowest and highest difficulty. A
            // difficulty list of [1000, 3000] draws from [1000, 3000).
            var goldValue = _random.NextInt(entry.difficulty.Prepend(int.MaxValue).Min(), entry.difficulty.Prepend(int.MinValue).Max());
            var isGuarded = _random.NextFloat() <= entry.guardChance;
            var children = entry.children?
                .Select(x => (count: x.count.Random(_random), objects: x.objects))
                .Select(tuple =>
                {
                    tuple.objects.GetRandom(out var selected, _random, tuple.count);
                    return selected;
                }).ToList();

            var filteredSpawns = new List<SpawnData>();

            foreach (var sp in spawnPoints)
            {
                filteredSpawns.Add(new SpawnData
                {
                    CanSpawnHostile = isGuarded && CanCreateHostile(goldValue, sp.point),
                    Point = sp.point,
                    MapEntityId = mapEntities[0],
                    IsClaimed = entry.isClaimed,
                    Player = sp.player,
                    DifficultyModifer = sp.difficultyModifier,
                    AllowToSpawnOnRoads = false
                });

                if (entry.type == RandomMapGeneratorBlueprintEntryType.Random)
                    mapEntities.Shuffle(_random);
            }

            if (filteredSpawns.Count <= 0)
                return;

            // Guards are placed only when every point in the group allows a hostile, so no region
            // in the group ends up guarded alone.
            var allTriggersGuard = filteredSpawns.All(data => data.CanSpawnHostile);

            foreach (var data in filteredSpawns)
            {
                var point = data.Point;

                // Non-synced setup because it differs per location
                // Fix for when overriden location component has bigger blocking size then default component.
                var locationComponent = _mapEntityManifest.GetBlueprint((ushort)data.MapEntityId)
                    .GetComponentBlueprint<LocationComponent>();

                // Shifts the anchor when the footprint at that point touches blocked tiles or
                // roads, as TryMovePoint decides.
                if (locationComponent && TryMovePoint(data.Point, locationComponent.LocalBlockingPoints, data.MapEntityId, out var movedPoint))
                    point = movedPoint;

                CreateState(data.MapEntityId, point, data.IsClaimed, data.Player, setupCallback);

                if (allTriggersGuard)
                {
                    // The shared gold value is scaled per point. For example, 2000 at a modifier
                    // of 1.5 gives a guard of difficulty 3000, while the troop count uses the
                    // unscaled value.
                    var levelModifer = goldValue * data.DifficultyModifer;
                    var zoneGuardingTier = _random.NextInt(0, entry.guardTiers.Length - 1);

                    TryCreateGuardingHostile((int)levelModifer, point, entry.guardTiers[zoneGuardingTier],
                        GetRandomTroopCount(goldValue));
                }

                TrySpawnSyncedChildren(entry.children, point, data.Player, children);
            }

            filteredSpawns.Clear();
        }

        private void SpawnGroupedMapEntities(AdventureMapEntities[] mapEntityIds, int2 point, byte player, bool isClaimed, bool allowToSpawnOnRoads, Action<MapEntityContainer> setupCallback = null)
        {
            // Each entity takes the next scattered free tile near the anchor. Entities that get no
            // tile are skipped silently.
            var finder = new RandomSpawnPointFinder(_random, _freedomChecker, point, allowToSpawnOnRoads);

            for (var j = 0; j < mapEntityIds.Length; j++)
            {
                // Non-pickups pass true so soft-blocked tiles count as taken, while pickups may
                // land on soft-blocked tiles.
                if (!finder.TryGetPoint(out var randomPoint, !EntityIsPickup(mapEntityIds[j])))
                    continue;

                // Fix for when overriden location component has bigger blocking size then default component.
                var locationComponent = _mapEntityManifest.GetBlueprint((ushort)mapEntityIds[j])
                    .GetComponentBlueprint<LocationComponent>();

                if (locationComponent && TryMovePoint(randomPoint, locationComponent.LocalBlockingPoints, mapEntityIds[j], out var movedPoint))
                    CreateState(mapEntityIds[j], movedPoint, isClaimed, player, setupCallback);
                else
                    CreateState(mapEntityIds[j], randomPoint, isClaimed, player, setupCallback);
            }
        }

        private bool EntityIsPickup(AdventureMapEntities entity)
        {
            return _mapEntityManifest.GetBlueprint((ushort)entity).Category == MapEntityCategory.Pickup;
        }

        /// <summary>
        /// Unlike the synced path, every spawn point rolls its own gold value, guard tier, guard
        /// chance and child counts.
        /// </summary>
        private void SpawnMapEntity(IReadOnlyList<ItemSpawnPoint> spawnPoints, Action<MapEntityContainer> setupCallback, RandomMapGeneratorBlueprintEntry entry)
        {
            // 0 index represents the root of each blueprint entry
            var mapEntities = entry.objects;
            mapEntities.Shuffle(_random);

            foreach (var sp in spawnPoints)
            {
                // Child counts are rolled per spawn point and indexed in parallel with
                // entry.children in TrySpawnChildren.
                var children = entry.children?.Select(x => x.count.Random(_random)).ToArray();
                var goldValue = _random.NextInt(entry.difficulty.Prepend(int.MaxValue).Min(), entry.difficulty.Prepend(int.MinValue).Max());
                var zoneGuardingTier = _random.NextInt(0, entry.guardTiers.Length - 1);
                var point = sp.point;

                // Fix for when overriden location component has bigger blocking size then default component.
                var locationComponent = _mapEntityManifest.GetBlueprint((ushort)mapEntities[0]).GetComponentBlueprint<LocationComponent>();

                if (locationComponent && TryMovePoint(point, locationComponent.LocalBlockingPoints, mapEntities[0], out var movedPoint))
                    point = movedPoint;

                CreateState(mapEntities[0], point, entry.isClaimed, sp.player, setupCallback);
                if (_random.NextFloat() <= entry.guardChance)
                {
                    var levelModifer = goldValue * sp.difficultyModifier;

                    TryCreateGuardingHostile((int)levelModifer, point, entry.guardTiers[zoneGuardingTier]);
                }

                TrySpawnChildren(entry.children, children, point, sp.player);

                if (entry.type == RandomMapGeneratorBlueprintEntryType.Random)
                    mapEntities.Shuffle(_random);
            }
        }

        /// <summary>
        /// For each child, tries the allowed directions in shuffled order and stops at the first
        /// tile free to stand on. If none is free, the last tried direction is used anyway.
        /// entities[i] is the selection made for children[i].
        /// </summary>
        private void TrySpawnSyncedChildren(RandomMapGeneratorBlueprintEntryChild[] children, int2 point, byte player, List<AdventureMapEntities[]> entities)
        {
            if (children == null || children.Length == 0)
                return;

            for (var i = 0; i < children.Length; i++)
            {
                var child = children[i];

                var armyPoint = point;
                if (child.direction.Length != 0)
                {
                    var directions = new List<Direction>(child.direction);
                    directions.Shuffle(_random);

                    for (var ii = 0; ii < directions.Count; ii++)
                    {
                        switch (directions[ii])
                        {
                            case Direction.North:
                                armyPoint = point + new int2(0, -1);
                                break;
                            case Direction.South:
                                armyPoint = point + new int2(0, 1);
                                break;
                            case Direction.West:
                                armyPoint = point + new int2(-1, 0);
                                break;
                            case Direction.East:
                                armyPoint = point + new int2(1, 0);
                                break;
                        }

                        // Try to find a valid location
                        if (_freedomChecker.IsFreeToStandOn(armyPoint))
                            break;
                    }
                }

                SpawnGroupedMapEntities(entities[i], armyPoint, player, false, true);
            }
        }

        /// <summary>
        /// Picks one allowed direction at random without checking whether it is free. It then
        /// selects counts[i] objects from the child's list and scatters them around that tile.
        /// </summary>
        private void TrySpawnChildren(RandomMapGeneratorBlueprintEntryChild[] children, int[] counts, int2 point, byte player, List<AdventureMapEntities> entities = null)
        {
            if (children == null || children.Length == 0)
                return;

            for (var i = 0; i < children.Length; i++)
            {
                var child = children[i];

                var armyPoint = point;
                if (child.direction.Length != 0)
                {
                    var direction = _random.NextInt(0, child.direction.Length);
                    switch (child.direction[direction])
                    {
                        case Direction.North:
                            armyPoint = point + new int2(0, -1);
                            break;
                        case Direction.South:
                            armyPoint = point + new int2(0, 1);
                            break;
                        case Direction.West:
                            armyPoint = point + new int2(-1, 0);
                            break;
                        case Direction.East:
                            armyPoint = point + new int2(1, 0);
                            break;
                    }
                }

                child.objects.GetRandom(out var arteGroup, _random, counts[i]);
                SpawnGroupedMapEntities(arteGroup, armyPoint, player, false, true);
            }
        }

        /// <summary>
        /// Places the guard on the given tile if it can be stood on, otherwise on the first
        /// standable neighbour in DesiredSpawnDirections order. Nothing is placed when no neighbour
        /// is free.
        /// </summary>
        private void TryCreateGuardingHostile(int difficulty, int2 point, GuardTier tier, int troopCount = -1)
        {
            if (difficulty <= 0)
                return;

            if (_freedomChecker.IsFreeToStandOn(point))
            {
                TryCreateHostile(difficulty, point, tier, false, troopCount);

                return;
            }

            for (int i = 0; i < DesiredSpawnDirections.Length; i++)
            {
                var dir = DesiredSpawnDirections[i];

                if (_freedomChecker.IsFreeToStandOn(point + dir))
                {
                    TryCreateHostile(difficulty, point + dir, tier, false, troopCount);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the same checks as TryCreateHostile without creating anything, always honouring
        /// soft blocks. The tile's region must belong to some origin.
        /// </summary>
        private bool CanCreateHostile(int difficulty, int2 point)
        {
            if (difficulty <= 0)
                return false;

            if (_freedomChecker.IsBlockedByObject(point))
                return false;

            if (_hostileRestrictions && _freedomChecker.IsSoftBlocked(point))
                return false;

            var regionId = _generator.Result.tileRegions[_mapTranslator.PointToIndex(point.x, point.y)];

            if (_generator.Result.origins.ToArray().All(x => x.region != regionId))
                return false;

            return true;
        }

        /// <summary>
        /// Rejects non-positive difficulty, tiles blocked by objects, soft-blocked tiles when
        /// restrictions apply, and tiles outside origin regions. Otherwise it places a
        /// RandomHostile whose troops are rolled from the tier and map theme.
        /// </summary>
        private bool TryCreateHostile(int difficulty, int2 point, GuardTier tier, bool ignoreSoftBlock = false, int troopCount = -1)
        {
            if (difficulty <= 0)
                return false;

            if (_freedomChecker.IsBlockedByObject(point))
                return false;

            if (_hostileRestrictions && !ignoreSoftBlock && _freedomChecker.IsSoftBlocked(point))
                return false;

            var regionId = _generator.Result.tileRegions[_mapTranslator.PointToIndex(point.x, point.y)];

            if (_generator.Result.origins.ToArray().All(x => x.region != regionId))
                return false;

            var troops = troopCount;
            // A non-positive troop count means the count comes from GetRandomTroopCount.
            if (troops <= 0)
                troops = GetRandomTroopCount(difficulty);

            CreateState(AdventureMapEntities.RandomHostile, point, false, 0, randomHostile =>
            {
                if (randomHostile.TryGetComponentData<IsRandomHostileComponentOverridableData>(out var isRandomHostileComponent))
                {
                    var (rndTroopTier, rndTier) = GetTroopType(tier);
                    // High-tier troops never get the neutral faction.
                    var rndFaction = GetRandomFaction(point, rndTroopTier == TroopTier.High);

                    isRandomHostileComponent.RandomTroopReference = new RandomTroopReference
                    {
                        faction = new FactionReference(rndFaction),
                        tier = rndTroopTier,
                        upgrade = rndTier,
                        goldValue = difficulty,
                        troopCount = troops
                    };

                    isRandomHostileComponent.ArtworkDirection = _random.NextFloat() < 0.5F ? ArtworkDirection.Left : ArtworkDirection.Right;
                }
            });

            return true;
        }

        /// <summary>
        /// Draws a threshold in [9000, 32000) and maps gold / threshold, clamped to 0..1, onto 2 to
        /// 9 stacks. For example, 10000 gold against a threshold of 20000 gives 5.5, truncated to
        /// 5.
        /// </summary>
        private int GetRandomTroopCount(int goldValue)
        {
            int GetTroopCount(float maxValue)
            {
                return (int)math.lerp(MinTroopStacks, MaxTroopStacks, math.clamp(goldValue / maxValue, 0f, 1f));   
            }

            return GetTroopCount(_random.NextInt(MinDifficultyThreshold, MaxDifficultyThreshold));
        }

        private int GetRandomFaction(int2 point, bool excludeNeutral)
        {
            var faction = 0;

            // One time in four the faction follows the ground theme under the point, shifting the
            // stored theme byte back up by one. Otherwise a random specific faction is picked,
            // with None allowed unless excluded.
            if (_random.NextFloat() <= 0.25F)
            {
                faction = _map.Contents.ThemesArray[_mapTranslator.PointToIndex(point.x, point.y)] + 1;
            }
            else
            {
                var factions = FactionTypesExtensions.GetSpecificFactions().ToList();
                if (!excludeNeutral) factions.Add(FactionTypes.None);
                factions.Shuffle(_random);

                faction = (int)factions.First();
            }

            return faction;
        }

        private (TroopTier, TroopUpgradeType) GetTroopType(GuardTier guardTier)
        {
            var tier = TroopTier.Low;

            var upgradeType = TroopUpgradeType.Vanilla;

            // Chance that the troop comes upgraded, per guard tier; unlisted tiers use 0.5.
            var chanceOfUpgrade = guardTier switch
            {
                GuardTier.Easy => 0.33f,
                GuardTier.Medium => 0.25f,
                GuardTier.Hard => 0.35f,
                GuardTier.VeryHard => 0.40f,
                _ => 0.50f
            };

            if (_random.NextFloat() < chanceOfUpgrade)
            {
                upgradeType = TroopUpgradeType.Upgraded;
            }

            // Easy picks low, medium or high in roughly equal thirds, Hard fixes medium and
            // VeryHard fixes high. Every other tier keeps low.
            switch (guardTier)
            {
                case GuardTier.Easy:
                    var val = _random.NextFloat();
                    tier = val switch
                    {
                        <= 0.33f => TroopTier.Low,
                        <= 0.66f => TroopTier.Medium,
                        _ => TroopTier.High
                    };
                    break;
                case GuardTier.Hard:
                    tier = TroopTier.Medium;
                    break;
                case GuardTier.VeryHard:
                    tier = TroopTier.High;
                    break;
            }

            return (tier, upgradeType);
        }

        /// <summary>
        /// Square ring at Chebyshev distance step. Step 1 gives the eight neighbours. Step 0 gives
        /// an empty set, because distances 0 and -1 both return only the centre.
        /// </summary>
        private HashSet<int2> GetPointsInBoundingBoxOutline(int2 center, int step)
        {
            var outerPoints = GetPointsInBoundingBox(center, step);
            var innerPoints = GetPointsInBoundingBox(center, step - 1);

            outerPoints.ExceptWith(innerPoints);

            return outerPoints;
        }

        /// <summary>
        /// All (2d + 1)² tiles of the square around the centre, with no clamping to the map bounds.
        /// A distance of 0 or less returns just the centre.
        /// </summary>
        private HashSet<int2> GetPointsInBoundingBox(int2 center, int distance)
        {
            if (distance <= 0) return new HashSet<int2> { center };

            var minX = center.x - distance;
            var maxX = center.x + distance;
            var minY = center.y - distance;
            var maxY = center.y + distance;

            var points = new HashSet<int2>(((maxX - minX) + 1) * ((maxY - minY) + 1)); // Capacity = length * width

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    points.Add(new int2(x, y));
                }
            }
            
            return points;
        }

        private double CalculateDistance(int2 point1, int2 point2)
        {
            int dx = point1.x - point2.x;
            int dy = point1.y - point2.y;

            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Steps from A toward B in the usual integer line algorithm, moving diagonally when both
        /// error tests pass. From (0, 0) to (3, 1) it adds (1, 0), (2, 1) and (3, 1).
        /// </summary>
        private HashSet<int2> GetPointsInLine(int2 pointA, int2 pointB, bool includeA, bool includeB)
        {
            var points = new HashSet<int2>();

            int dx = Math.Abs(pointB.x - pointA.x);
            int dy = Math.Abs(pointB.y - pointA.y);
            int sx = Math.Sign(pointB.x - pointA.x);
            int sy = Math.Sign(pointB.y - pointA.y);

            int err = dx - dy;
            var currentPoint = pointA;

            if (includeA)
                points.Add(currentPoint);

            while (currentPoint.x != pointB.x || currentPoint.y != pointB.y)
            {
                int e2 = 2 * err;
                if (e2 > -dy)
                {
                    err -= dy;
                    currentPoint.x += sx;
                }

                if (e2 < dx)
                {
                    err += dx;
                    currentPoint.y += sy;
                }

                points.Add(currentPoint);
            }

            if (includeB)
            {
                points.Add(pointB);
            }

            return points;
        }

        /// <summary>
        /// Euclidean nearest point. On ties the earliest point in the list wins, and an empty or
        /// null list throws.
        /// </summary>
        private int2 GetClosestPoint(List<int2> listOfPoints, int2 referencePoint)
        {
            if (listOfPoints == null || listOfPoints.Count == 0)
            {
                throw new ArgumentException("List of points is empty or null.");
            }

            var closestPoint = listOfPoints[0];
            double shortestDistance = CalculateDistance(closestPoint, referencePoint);

            foreach (var point in listOfPoints)
            {
                double currentDistance = CalculateDistance(point, referencePoint);

                if (currentDistance < shortestDistance)
                {
                    shortestDistance = currentDistance;
                    closestPoint = point;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Footprints of 2, 6 and 15 blocking tiles select the small settlement, large settlement
        /// and town offsets. Any other size yields null, and HandleTownRoads then keeps only the
        /// road clearing.
        /// </summary>
        private int2[] GetTownRoadConnectionPointsFromLocation(LocationComponentOverridableData locationComponent, int2 point)
        {
            if (locationComponent == null) return null;

            int2[] roadConnectionPoints;

            switch (locationComponent.LocalBlockingPoints.Length)
            {
                case 2:
                    roadConnectionPoints = SmallSettlementConnections.GetPoints(point);
                    break;
                case 6:
                    roadConnectionPoints = LargeSettlementRoadConnections.GetPoints(point);
                    break;
                case 15:
                    roadConnectionPoints = TownRoadConnections.GetPoints(point);
                    break;
                default:
                    roadConnectionPoints = null;
                    break;
            }

            return roadConnectionPoints;
        }

        private bool AreAnyItemsEqual<T>(List<T> list1, List<T> list2)
        {
            return list1.Intersect(list2).Any(); 
        }

        /// <summary>
        /// Only towns are affected. Roads inside the stamp's bounding box padded by 2 are erased.
        /// Each connection point is linked to the nearest road end found in the ring at padding 3,
        /// and ends left with at most one road neighbour are linked back to a connection point.
        /// </summary>
        private void HandleTownRoads(MapEntityContainer state, int2 point, List<int2> area)
        {
            if (!state.TryGetComponentData<AgnosticTownComponentOverridableData>(out _))
                return;

            // Remove road tiles at the towns final area
            // acts as padding
            var townPadded = FillOutline(area, 2);
            foreach (var p in townPadded)
            {
                var index = _mapTranslator.PointToIndex(p.x, p.y);
                if (_map.Contents.RoadsArray[index] > 0)
                    _map.Contents.RoadsArray[index] = 0;
            }

            var connectionPoints = GetTownRoadConnectionPointsFromLocation(state.GetComponentData<LocationComponentOverridableData>(), point);
            if (connectionPoints == null) return;

            // The ring just outside the cleared box, where cut roads now end.
            var townOutline = FillOutline(area, 3).Except(townPadded);

            var tips = new List<int2>();
            foreach (var p in townOutline)
            {
                var index = _mapTranslator.PointToIndex(p.x, p.y);
                if (_map.Contents.RoadsArray[index] > 0)
                    tips.Add(p);
            }

            // Padding 0 is the stamp's own bounding box, and connecting lines must not cross it.
            var restrictedArea = FillOutline(area, 0);

            foreach (var connectionPoint in connectionPoints)
            {
                TryConnectRoad(tips, connectionPoint, restrictedArea, out _);
            }

            foreach (var tip in tips)
            {
                var outline = GetPointsInBoundingBoxOutline(tip, 1);

                var roadCount = 0;

                foreach (var somePoint in outline)
                {
                    var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                    if (_map.Contents.RoadsArray[roadIndex] <= 0)
                        continue;
                    roadCount++;
                }

                if (roadCount <= 1)
                    TryConnectRoad(connectionPoints.ToList(), tip, restrictedArea, out _);
            }
        }

        private void ApplyRandomMapStamp(MapEntityContainer state, RandomMapStampComponent stampComponent, int2 point)
        {
            // Stamp data comes from the blueprint component rather than the entity's altered
            // state. A null result skips all stamp handling.
            var overriddenStampComponent = (RandomMapStampComponentOverrideableData)stampComponent.CreateOverridableData();

            if (overriddenStampComponent == null) 
                return;

            var area = CommonStampComponent
                .GetStampTiles(state.Point, overriddenStampComponent.softBlock)
                .Select(tile => tile.position)
                .ToList();

            if (area.Any()) 
            {
                // The stamp's bounding box, padded by 2, is soft-blocked so later hostiles and
                // entities that honour soft blocks keep their distance.
                var padded = FillOutline(area, 2);
                foreach (var p in padded)
                {
                    _freedomChecker.SoftBlock(p);
                }

                HandleTownRoads(state, point, area);
            }

            // Optionally links the entity's anchor to a road 1 to 4 tiles away, writing road value
            // 1 only on tiles that have no road yet.
            if (overriddenStampComponent.tryConnectToRoads
                && TryFindRoadConnectionPath(point, 1, 4, out var path))
            {
                foreach (var somePoint in path)
                {
                    var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                    if (_map.Contents.RoadsArray[roadIndex] <= 0)
                        _map.Contents.RoadsArray[roadIndex] = (byte)1;
                }
            }
        }

        /// <summary>
        /// Follows the road the point sits on for up to distance steps, each time taking the first
        /// road neighbour of the last added tile. TryFindRoadConnectionPath excludes these tiles so
        /// it looks for a different road.
        /// </summary>
        private HashSet<int2> GetConnectingRoadTiles(int2 looseEnd, int distance)
        {
            var result = new HashSet<int2> { looseEnd };

            for (var i = 1; i <= distance; i++)
            {
                var outline = GetPointsInBoundingBoxOutline(result.Last(), 1);

                foreach (var somePoint in outline)
                {
                    var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                    if (_map.Contents.RoadsArray[roadIndex] > 0)
                    {
                        result.Add(somePoint);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Searches rings from minDistance to maxDistance for the first road tile not on the
        /// point's own road. It then returns the straight line between them, without both ends, if
        /// every tile on it is walkable with decorations counted.
        /// </summary>
        private bool TryFindRoadConnectionPath(int2 point, int minDistance, int maxDistance, out List<int2> path)
        {
            path = new List<int2>();

            if (minDistance > maxDistance)
                return false;

            // remove close tiles
            var close = GetConnectingRoadTiles(point, maxDistance);

            var other = int2.zero;
            for (var i = minDistance; i <= maxDistance; i++)
            {
                var outline = GetPointsInBoundingBoxOutline(point, i);
                outline.ExceptWith(close);
                var foundSignificantRoad = false;

                foreach (var somePoint in outline)
                {
                    var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                    if (_map.Contents.RoadsArray[roadIndex] > 0)
                    {
                        foundSignificantRoad = true;
                        other = somePoint;
                        break;
                    }
                }

                if (foundSignificantRoad)
                    break;
            }

            // other keeps int2.zero when no ring held a qualifying road, so zero is read as not
            // found.
            if (other.x == 0 && other.y == 0)
                return false;

            path.AddRange(GetPointsInLine(point, other, false, false));

            return IsPathWalkable(path, false);
        }

        private bool IsPathWalkable(IEnumerable<int2> path, bool excludeDecorations)
        {
            return path.All(int2 => _freedomChecker.IsWalkableEnvironment(int2, excludeDecorations));
        }

        /// <summary>
        /// Connects to the nearest candidate. If that line crosses the restricted area or
        /// unwalkable ground (decorations ignored), it tries the second nearest once. The line,
        /// including both ends, is painted with the target tile's road value, or 1 when the target
        /// has none.
        /// </summary>
        private bool TryConnectRoad(List<int2> connectionPoints, int2 pointToConnect, List<int2> restrictedArea, out int2 connectionPoint)
        {
            connectionPoint = default;

            if (restrictedArea == null || connectionPoints == null || connectionPoints.Count == 0)
                return false;

            var closestPoint = GetClosestPoint(connectionPoints, pointToConnect);
            var path = GetPointsInLine(closestPoint, pointToConnect, true, true).ToList();
            if (AreAnyItemsEqual(restrictedArea, path) || !IsPathWalkable(path, true))
            {
                var pointsToExamine = connectionPoints.Except(new List<int2> { closestPoint }).ToList();
                if (pointsToExamine.Count == 0)
                    return false;

                var nextClosestPoint = GetClosestPoint(pointsToExamine, pointToConnect);
                path = GetPointsInLine(nextClosestPoint, pointToConnect, true, true).ToList();

                if (AreAnyItemsEqual(restrictedArea, path) || !IsPathWalkable(path, true))
                    return false;

                connectionPoint = nextClosestPoint;
            }
            else
            {
                connectionPoint = closestPoint;
            }

            var index = _mapTranslator.PointToIndex(pointToConnect.x, pointToConnect.y);
            var startingValue = _map.Contents.RoadsArray[index] <= 0 ? (byte)1 : _map.Contents.RoadsArray[index];

            foreach (var somePoint in path)
            {
                var roadIndex = _mapTranslator.PointToIndex(somePoint.x, somePoint.y);
                _map.Contents.RoadsArray[roadIndex] = startingValue;
            }

            return true;
        }

        /// <summary>
        /// Pickups are never moved. A footprint that is standable, road-free and has no
        /// neighbouring non-pickup entity or blocking object stays put. Otherwise the eight offsets
        /// are tried in order, and the first clean shifted footprint sets movedPoint to its first
        /// tile.
        /// </summary>
        private bool TryMovePoint(int2 worldPoint, IEnumerable<Vector2Int> localBlockingPoints, AdventureMapEntities mapEntity, out int2 movedPoint)
        {
            movedPoint = worldPoint;
            if (EntityIsPickup(mapEntity))
                return false;

            var worldCoords = localBlockingPoints.Select(blockingPoint => new int2(blockingPoint.x + worldPoint.x, blockingPoint.y + worldPoint.y)).ToList();
            if (TryGetBlockingNeighbours(worldCoords, out var blockingNeighbours))
            {
                if (blockingNeighbours.Count <= 0)
                    return false;
            }

            var possiblePositions = DesiredSpawnDirections;
            foreach (var spawnDirection in possiblePositions)
            {
                var newWorldCoords = worldCoords.Select(point => point + spawnDirection).ToList();
                if (TryGetBlockingNeighbours(newWorldCoords, out var neighbourBlocking))
                {
                    if (neighbourBlocking.Count == 0)
                    {
                        movedPoint = newWorldCoords.First();
                        return true;
                    }
                }
            }
            return false;

            // Returns false when any footprint tile cannot be stood on or holds a road. Otherwise
            // it lists neighbour tiles holding a non-pickup entity, or a blocking object with no
            // entity on it.
            bool TryGetBlockingNeighbours(IEnumerable<int2> points, out List<int2> neighbours)
            {
                neighbours = new List<int2>();

                foreach (var point in points)
                {
                    if (!_freedomChecker.IsFreeToStandOn(point))
                        return false;

                    var index = _mapTranslator.PointToIndex(point.x, point.y);
                    if (_map.Contents.RoadsArray[index] > 0)
                        return false;

                    foreach (var neighbour in GetPointsInBoundingBoxOutline(point, 1))
                    {
                        var isOccupiedByEntity = false;

                        foreach (var mapEntityFormat in _map.Contents.MapEntities)
                        {
                            var entityPoint = new int2((int)mapEntityFormat.X, (int)mapEntityFormat.Y);
                            if (!neighbour.Equals(entityPoint))
                                continue;

                            if (!EntityIsPickup((AdventureMapEntities)mapEntityFormat.Id))
                                neighbours.Add(neighbour);

                            isOccupiedByEntity = true;
                        }

                        if (!isOccupiedByEntity && _freedomChecker.IsBlockedByObject(neighbour))
                            neighbours.Add(neighbour);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Every entity is placed here in a fixed order. Stamps are applied before the footprint is
        /// blocked, and the setup callback runs before Format, so its edits are saved. Claimed
        /// entities join team player - 1, so player 1 becomes team 0.
        /// </summary>
        private void CreateState(AdventureMapEntities entity, int2 point, bool isClaimed = false, int player = 0, Action<MapEntityContainer> setupCallback = null)
        {
            var targetContainer = new MapEntityContainer(_objectSerializer, _mapEntityManifest, entity, point);
            // Removes decorations and water under the footprint so the entity never sits on an
            // obstacle.
            ClearMapEntityOfDecorationsAndWater(targetContainer);

            if (_mapEntityManifest.GetBlueprint((ushort)entity).TryGetComponentBlueprint<RandomMapStampComponent>(out var stampComponent))
            {
                ApplyRandomMapStamp(targetContainer, stampComponent, point);
            }

            ApplyMapEntityStamps(targetContainer);

            _freedomChecker.Block(point);

            if (targetContainer.TryGetComponentData<LocationComponentOverridableData>(out var locationComponent))
            {
                foreach (var point2 in locationComponent.LocalBlockingPoints)
                {
                    _freedomChecker.Block(point + point2.ToInt2());
                }
            }

            if (isClaimed && targetContainer.TryGetComponentData<ClaimableComponentOverridableData>(out var claimableComponent)
                          && claimableComponent != null)
            {
                claimableComponent.StartingTeam.SetTeamId(player - 1);
            }
            
            if (targetContainer.TryGetComponentData<HasBuildSitesComponentOverridableData>(out var hasBuildSitesComponent))
            {
                // Blocks a rectangle from the anchor sized by the footprint's largest x and its
                // largest y plus one. A maximum of (3, 2) blocks a 3 × 3 area.
                if (locationComponent != null)
                {
                    var largestX = 0;
                    var largestY = 0;

                    foreach (var value in locationComponent.LocalBlockingPoints)
                    {
                        if (value.x > largestX)
                            largestX = value.x;

                        if (value.y > largestY)
                            largestY = value.y;
                    }

                    // Block on top of camp already placed
                    _freedomChecker.Block(point, new int2(largestX, largestY + 1));
                }

                // Reserves each build site's area, sized small 1 × 2, medium 2 × 2 and large 2 ×
                // 3.
                foreach (var site in hasBuildSitesComponent.SiteDefinitions)
                {
                    var position = point + site.LocalPosition.ToInt2();
                    switch (site.Size)
                    {
                        case BuildSiteSize.Small:
                            _freedomChecker.Block(position, new int2(1, 2));
                            break;
                        case BuildSiteSize.Medium:
                            _freedomChecker.Block(position, new int2(2, 2));
                            break;
                        case BuildSiteSize.Large:
                            _freedomChecker.Block(position, new int2(2, 3));
                            break;
                    }
                }
            }

            if (targetContainer.TryGetComponentData<DwellingBasedOnFactionComponentOverridableData>(out var dwellingBasedOnFactionComponent))
            {
                // Player-owned dwellings follow their owner's faction. Unowned ones follow the
                // ground theme under them.
                if (player > 0)
                {
                    dwellingBasedOnFactionComponent.Type = BasedOnFactionComponentType.DependingOnOwningFaction;
                    dwellingBasedOnFactionComponent.AllowChangesDuringGamePlay = true;
                    dwellingBasedOnFactionComponent.IsCurrentlyOwned = isClaimed;
                    dwellingBasedOnFactionComponent.StartingTeam.SetTeamId(player - 1);
                }
                else
                {
                    dwellingBasedOnFactionComponent.Type = BasedOnFactionComponentType.DependingOnGroundTheme;
                    dwellingBasedOnFactionComponent.AllowChangesDuringGamePlay = true;
                }
            }

            if (EntitiesToClear.Contains(entity))
            {
                // Half of the eight directions gives four, so these entities clear the first four
                // offsets around them.
                var directionsToCheck = (int)(DesiredSpawnDirections.Length * 0.5F);

                for (var i = 0; i < directionsToCheck; i++)
                {
                    var testPoint = point + DesiredSpawnDirections[i];
                    ClearPoint(testPoint);
                }
            } else if (!EntityIsPickup(entity))
            {
                // Non-pickups clear the tile at y-1, the first desired direction.
                var testPoint = point + DesiredSpawnDirections.First();
                ClearPoint(testPoint);
            }

            if (setupCallback != null) 
                setupCallback(targetContainer);

            if (entity == AdventureMapEntities.GoldMine || 
                entity == AdventureMapEntities.RandomDropLocation)
            {
                _gamemodeEntities.Add(entity);
            }

            _map.Contents.MapEntities.Add(targetContainer.Format());
        }

        private void ClearPoint(int2 point)
        {
            var index = _mapTranslator.PointToIndex(point.x, point.y);
            _map.Contents.DecorationsArray[index] = 0;
            _map.Contents.StandaloneDecorationsArray[index] = 0;
            _map.Contents.WaterArray[index] = 0;
        }
        /// <summary>
        /// Returns every tile of the points' bounding box grown by padding, interior included.
        /// Points spanning x 10 to 12 and y 5 to 6 with padding 2 give x 8 to 14 by y 3 to 8, which
        /// is 42 tiles. Empty input gives an empty list.
        /// </summary>
        private List<int2> FillOutline(IReadOnlyCollection<int2> outline, int padding)
        {
            if (outline == null || !outline.Any())
            {
                return new List<int2>();
            }

            var minX = outline.Min(point => point.x);
            var minY = outline.Min(point => point.y);
            var maxX = outline.Max(point => point.x);
            var maxY = outline.Max(point => point.y);

            var expandedPoints = new List<int2>();

            for (int x = minX - padding; x <= maxX + padding; x++)
            {
                for (int y = minY - padding; y <= maxY + padding; y++)
                {
                    expandedPoints.Add(new int2
                    {
                        x = x,
                        y = y
                    });
                }
            }

            return expandedPoints;
        }

        private void ClearMapEntityOfDecorationsAndWater(MapEntityContainer container)
        {
            // Entities without a location component keep the ground under them untouched.
            var locationComponent = container.GetComponentData<LocationComponentOverridableData>();
            if (locationComponent != null)
            {
                for (int i = 0; i < locationComponent.LocalBlockingPoints.Length; i++)
                {
                    var localBlockingPoint = container.Point + locationComponent.LocalBlockingPoints[i].ToInt2();
                    var index = _mapTranslator.PointToIndex(localBlockingPoint.x, localBlockingPoint.y);
                    _map.Contents.DecorationsArray[index] = 0;
                    _map.Contents.StandaloneDecorationsArray[index] = 0;
                    _map.Contents.WaterArray[index] = 0;
                }
            }
        }

        /// <summary>
        /// True when at least one of the three tiles can be stood on.
        /// </summary>
        private bool IsAnyDirectionFree(int2 direction1, int2 direction2, int2 direction3)
        {
            var isFacingNorthFree = _freedomChecker.IsFreeToStandOn(direction1);
            var isFacingWestFree = _freedomChecker.IsFreeToStandOn(direction2);
            var isFacingEastFree = _freedomChecker.IsFreeToStandOn(direction3);

            return isFacingNorthFree || isFacingWestFree || isFacingEastFree;
        }

        /// <summary>
        /// Applies the cartography stamp carried in the entity's altered data. Blocking values that
        /// would seal a free side next to the anchor are dropped first, then any value landing on
        /// an object-blocked tile, or a road value on an existing road.
        /// </summary>
        private void ApplyMapEntityStamps(MapEntityContainer container)
        {
            var stampComponent = container.GetComponentData<RandomMapStampComponentOverrideableData>();
            if (stampComponent == null)
                return;

            var stamps = CommonStampComponent.CreateStamps(container.BlueprintId, null, container.Point, stampComponent.entry,
                true, true, true, true, true, true, true).ToList();

            bool CanDrawHere(CartographyValueUpdate value)
            {
                // Values whose type is at or below Themes, and mission values, are always drawn.
                if (value.type <= CartographyValueType.Themes ||
                    value.type == CartographyValueType.Missions)
                    return true;

                var index = _mapTranslator.PointToIndex(value.position.x, value.position.y);
                if (_freedomChecker.IsBlockedByObject(index))
                    return false;

                if (value.type == CartographyValueType.Roads && _map.Contents.RoadsArray[index] > 0)
                    return false;

                return true;
            }

            // stampValues might be a list with a lot of blocking points that dont matter because they are "soft blocks"
            List<CartographyValueUpdate> ValidateStampValues(List<CartographyValueUpdate> stampValues)
            {
                var worldPoint = new int2(container.Point.x - 1, container.Point.y);
                var worldPoint2 = new int2(container.Point.x - 1, container.Point.y);
                var worldPoint3 = new int2(container.Point.x, container.Point.y - 1);

                var isFacingWestFree = _freedomChecker.IsFreeToStandOn(worldPoint);
                var isFacingNorthFree = _freedomChecker.IsFreeToStandOn(worldPoint2);
                var isFacingSouthFree = _freedomChecker.IsFreeToStandOn(worldPoint3);

                var badValues = new HashSet<CartographyValueUpdate>();

                // Scanning stops after the first tile that yields bad values, so at most one side
                // is opened per stamp.
                foreach (var stampValue in stampValues.TakeWhile(_ => badValues.Count <= 0))
                {
                    if (stampValue.type != CartographyValueType.Blocking) continue;

                    // { X, X, X, X, X, X, X },
                    // { -, -, -, -, -, -, - },
                    // { -, -, -, -, -, -, - },
                    // { -, -, -, -, -, -, - },
                    // { -, -, -, -, 2, -, - },
                    // { -, -, -, 3, 1, 5, - },
                    // { -, -, -, -, 4, -, - },
                    // The number below is the worldPoint. The X value represents all of the points that is free to stand on.

                    // IsAnyDirectionFree returns true if one of the points is free. All the points are 1,2,3 blockers, and X is what we are checking
                    // as all map entities are "yanked" to the point.

                    if (stampValue.position.Equals(worldPoint3) && isFacingSouthFree)
                    {
                        // Checking if any of the 3 neighbors is free
                        var neighbor1 = stampValue.position + new int2(-1, 0);
                        var neighbor2 = stampValue.position + new int2(1, 0);
                        var neighbor3 = stampValue.position + new int2(0, -1);

                        if (!IsAnyDirectionFree(neighbor1, neighbor2, neighbor3)) continue;

                        // Drops the matched blocking tile together with any values on its three
                        // neighbours, keeping a passage beside the anchor.
                        badValues.AddRange(stampValues.Where(v => v.position.Equals(neighbor1) || v.position.Equals(neighbor2) || v.position.Equals(neighbor3)));
                        badValues.Add(stampValue);
                    }
                    else if (stampValue.position.Equals(worldPoint) && isFacingWestFree)
                    { 
                        // Checking if any of the 3 neighbors is free
                        var neighbor1 = stampValue.position + new int2(0, 1);
                        var neighbor2 = stampValue.position + new int2(-1, 0);
                        var neighbor3 = stampValue.position + new int2(0, -1);

                        if (!IsAnyDirectionFree(neighbor1, neighbor2, neighbor3)) continue;

                        badValues.AddRange(stampValues.Where(v => v.position.Equals(neighbor1) || v.position.Equals(neighbor2) || v.position.Equals(neighbor3)));
                        badValues.Add(stampValue);
                    }
                    else if (stampValue.position.Equals(worldPoint2) && isFacingNorthFree)
                    {
                        // Checking if any of the 3 neighbors is free
                        var neighbor1 = stampValue.position + new int2(0, 1);
                        var neighbor2 = stampValue.position + new int2(1, 0);
                        var neighbor3 = stampValue.position + new int2(0, -1);

                        if (!IsAnyDirectionFree(neighbor1, neighbor2, neighbor3)) continue;

                        badValues.AddRange(stampValues.Where(v => v.position.Equals(neighbor1) || v.position.Equals(neighbor2) || v.position.Equals(neighbor3)));
                        badValues.Add(stampValue);
                    }
                }

                stampValues.RemoveAll(x => badValues.Contains(x));

                return stampValues;
            }

            var validatedStamps = ValidateStampValues(stamps);

            // Filters in place by index, advancing only when the current value is kept.
            var i = 0;
            while (i < validatedStamps.Count)
            {
                var stamp = validatedStamps[i];
                if (CanDrawHere(stamp))
                {
                    i++;
                }
                else
                {
                    validatedStamps.RemoveAt(i);
                }
            }

            // An empty result skips the provider call entirely.
            if (validatedStamps.Count == 0)
                return;

            CartographyStamps.Apply(_provider, validatedStamps.ToArray());
        }

        private int GetRandomIntFromFloat2(float2 val)
        {
            return (int)math.round(_random.NextFloat(val.x, val.y));
        }

        private static int[] EnumArrayToIntArray<TEnum>(IEnumerable<TEnum> enumArray) where TEnum:Enum
        {
            // Converts enum values to their integer values, which the library generator receives
            // as win conditions.
            return enumArray.Select(e => Convert.ToInt32(e)).ToArray();
        }

        internal static AdventureWinCondition[] GetFirstWinCondition(AdventureWinCondition[] winConditions)
        {
            // Throws when the array is empty.
            return new []{winConditions.First()};
        }

        /// <summary>
        /// Ten team colours in shuffled order. PlacePortals takes from this queue and builds a
        /// fresh one when it runs out.
        /// </summary>
        internal static Queue<TeamColor> CreateColorQueue()
        {
            List<TeamColor> teamColors = new List<TeamColor>
            {
                TeamColor.Blue,
                TeamColor.Purple,
                TeamColor.Red,
                TeamColor.Green,
                TeamColor.DarkBlue,
                TeamColor.Yellow,
                TeamColor.Teal,
                TeamColor.Orange,
                TeamColor.Black,
                TeamColor.Pink,
            };
            teamColors.Shuffle();
            Queue<TeamColor> colorQueue = new Queue<TeamColor>();
            foreach (var teamColor in teamColors)
            {
                colorQueue.Enqueue(teamColor);
            }
            return colorQueue;
        }

        /// <summary>
        /// Radius range per edge type. FillEdges treats it as [min, max), so Border always paints
        /// only the edge tile.
        /// </summary>
        internal static int2 GetEdgeRadiusRange(RegionLocation location)
        {
            switch (location)
            {
                case RegionLocation.Inner:
                    return new int2(0, 2);
                case RegionLocation.Outer:
                    return new int2(1, 2);
                case RegionLocation.Border:
                    return new int2(0, 1);
                case RegionLocation.None:
                    return new int2(0, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(location), location, null);
            }
        }

        /// <summary>
        /// Converts a road array index to a point and places the entity there, unclaimed and
        /// without setup.
        /// </summary>
        private void SpawnEntityAtIndex(AdventureMapEntities entityToSpawn, int index)
        {
            CreateState(entityToSpawn, _mapTranslator.IndexToPoint(index));
        }
    }
}
