/*
 * Serves adventure maps from four sources: built-in levels, local files, downloaded mod levels and
 * the random generator. Both metadata and full map loads choose their source by
 * MapProviderData.type. The listing methods append MapProviderData entries to lists the caller
 * owns, and those entries can later be passed back into GetLevelMetadata or GetLevel. Local and
 * downloaded maps go through the local serializer and then through the profanity cache manager
 * before they are returned. LocalDownloadedProvider is a settable property rather than a
 * constructor argument, so it must be assigned before local levels are listed or downloaded ones
 * are loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Adventure.Map;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Mods;
using UnityEngine.Pool;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    public class AdventureMapProvider : IAdventureMapProvider
    {
        private readonly IInternalLevelSerializer _internalLevelSerializer;
        private readonly ILocalLevelSerializer _localLevelSerializer;
        private readonly IRandomMapGenerator _randomMapGenerator;
        private readonly IClientSettings _clientSettings;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IProfanityCacheManager _profanityCacheManager;
        
        /// <summary>
        /// Fills a list with (path, mod identifier, latest version) tuples for downloaded levels.
        /// GetLocalLevelsData and the name lookup in GetFilePathFromLocalDownloadedName both
        /// dereference it.
        /// </summary>
        public IAdventureMapSubprovider LocalDownloadedProvider { get; set; }

        public AdventureMapProvider(IInternalLevelSerializer internalLevelSerializer, 
            ILocalLevelSerializer localLevelSerializer,
            IRandomMapGenerator randomMapGenerator,
            IClientSettings clientSettings,
            IFileSystemManager fileSystemManager,
            IProfanityCacheManager profanityCacheManager)
        {
            _internalLevelSerializer = internalLevelSerializer;
            _localLevelSerializer = localLevelSerializer;
            _randomMapGenerator = randomMapGenerator;
            _clientSettings = clientSettings;
            _fileSystemManager = fileSystemManager;
            _profanityCacheManager = profanityCacheManager;
        }

        /// <summary>
        /// Synchronous sources are wrapped with UniTask.FromResult. An unresolvable Local path
        /// yields null metadata, while a LocalDownloaded name with no match surfaces as a
        /// FileNotFoundException from the lookup. Any other type value throws
        /// NotImplementedException.
        /// </summary>
        public UniTask<AdventureMapMetadata> GetLevelMetadata(MapProviderData data, CancellationToken cancellationToken = new CancellationToken())
        {
            switch (data.type)
            {
                case MapProviderType.Internal:
                    return UniTask.FromResult(_internalLevelSerializer.LoadMetadata(data.levelType, data.path));
                    
                case MapProviderType.Local:
                    if (!_fileSystemManager.TryGetFileSystemPath(data.path, out FileSystemPath filePath))
                    {
                        return UniTask.FromResult((AdventureMapMetadata)null);
                    }
                    return _localLevelSerializer.LoadMetadata(filePath, cancellationToken);
                    
                case MapProviderType.LocalDownloaded:
                    return GetLocalDownloadedLevelMetadata(data.path, cancellationToken);
                
                case MapProviderType.Random:
                    return UniTask.FromResult(_randomMapGenerator.GenerateMetadata(data.randomGeneratorLayout));
                    
                default:
                    throw new NotImplementedException("Missing implementation of GetLevelMetadata() for " + data.type);
            }
        }
        
        /// <summary>
        /// playerFactions is read only by the Random branch. ensureCompability is forwarded to
        /// every branch except Random.
        /// </summary>
        public UniTask<MapFormat> GetLevel(MapProviderData data, FactionTypes[] playerFactions = null, CancellationToken cancellationToken = new CancellationToken(), bool ensureCompability = true)
        {
            switch (data.type)
            {
                case MapProviderType.Internal:
                    return UniTask.FromResult(_internalLevelSerializer.Load(data.levelType, data.path, ensureCompability));
                
                case MapProviderType.Local:
                    return GetLocalLevel(data, cancellationToken, ensureCompability);

                case MapProviderType.LocalDownloaded:
                    return GetLocalDownloadedLevel(data.path, ensureCompability, cancellationToken);
                
                case MapProviderType.Random:
                    return GetRandomLevel(data.seed, data.randomGeneratorLayout, data.randomGeneratorSublayout, data.randomGeneratorWinConditions, playerFactions, cancellationToken);
                    
                default:
                    throw new NotImplementedException("Missing implementation of GetLevel() for " + data.type);
            }
        }

        /// <summary>
        /// A null result means data.path could not be resolved. The profanity filter is given the
        /// same resolved path and the loaded map, and it is awaited before the map is returned.
        /// </summary>
        private async UniTask<MapFormat> GetLocalLevel(MapProviderData data, CancellationToken cancellationToken, bool ensureCompability)
        {
            if (!_fileSystemManager.TryGetFileSystemPath(data.path, out FileSystemPath resolvedPath))
            {
                return null;
            }
            
            MapFormat map = await _localLevelSerializer.Load(resolvedPath, cancellationToken, ensureCompability);
            await _profanityCacheManager.ApplyProfanityFilter(resolvedPath, map, cancellationToken);
            return map;
        }
        
        private async UniTask<MapFormat> GetRandomLevel(uint seed, string layoutName, int sublayout, AdventureWinCondition[] winConditions, FactionTypes[] playerFactions, CancellationToken cancellationToken)
        {
            // The generator's asynchronous response is awaited on the Update player loop timing
            // with the caller's token. An unsuccessful response becomes an exception naming the
            // layout, so callers never receive a null map from this path.
            AsyncResponse<MapFormat> result = await _randomMapGenerator.Generate(seed, layoutName, sublayout, winConditions, playerFactions).ToUniTask(PlayerLoopTiming.Update, cancellationToken);
            if (!result.Success)
            {
                throw new Exception("Unable to generate random level for layout: " + layoutName);
            }
            
            return result.Value; 
        }

        /// <summary>
        /// Only Adventure-type internal levels are listed. The work is synchronous, so an already
        /// completed task is returned.
        /// </summary>
        public UniTask GetInternalSkirmishLevelsData(List<MapProviderData> results, CancellationToken cancellationToken = new CancellationToken())
        {
            GetInternalLevelsData(LevelType.Adventure, results);
            return UniTask.CompletedTask;
        }
        
        private void GetInternalLevelsData(LevelType type, List<MapProviderData> results)
        {
            // Only profiles that the debug content-profile setting includes are visited. Each one
            // adds the level keys exclusive to it, tagged with that profile.
            foreach (ContentProfileType profile in EnumUtility<ContentProfileType>.Values)
            {
                if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(profile))
                {
                    continue;
                }
                
                string[] levelKeys = _internalLevelSerializer.GetExclusiveToProfile(type, profile);
                for (int i = 0; i < levelKeys.Length; i++)
                {
                    // The key is used as both name and path. An Internal load later hands it back
                    // to the internal serializer together with levelType.
                    string path = levelKeys[i];
                    results.Add(new MapProviderData()
                    {
                        name = levelKeys[i],
                        path = path,
                        type = MapProviderType.Internal,
                        levelType = type,
                        contentProfile = profile
                    });
                }
            }
        }
        
        public async UniTask GetLocalLevelsData(List<MapProviderData> results, CancellationToken cancellationToken = new CancellationToken())
        {
            // The lists are rented from ListPool and returned when their using scope ends. The
            // nested scopes keep each list alive until the awaits that read it have finished.
            using (ListPool<FileSystemPath>.Get(out List<FileSystemPath> modListPaths))
            {
                await _localLevelSerializer.List(LevelType.Adventure, modListPaths, cancellationToken);
                
                using (ListPool<(FileSystemPath, string, string)>.Get(out var modPaths))
                {
                    foreach (FileSystemPath path in modListPaths)
                    {
                        // Plain local files carry no mod identifier (null) and an empty version
                        // string.
                        modPaths.Add((path, null, String.Empty));
                    }
                    
                    // Local entries are appended before LocalDownloaded ones, so results hold all
                    // local files first, followed by downloaded mod levels.
                    await GenerateProviderData(modPaths, MapProviderType.Local, results, cancellationToken);
                    using (ListPool<(FileSystemPath, string, string)>.Get(out List<(FileSystemPath, string, string)> cachedModPaths))
                    {
                        await LocalDownloadedProvider.ListAllLevels(cachedModPaths, cancellationToken);
                        await GenerateProviderData(cachedModPaths, MapProviderType.LocalDownloaded, results, cancellationToken);
                    }
                }
                
            }
        }
        
        private async UniTask GenerateProviderData(IEnumerable<(FileSystemPath, string, string)> paths, MapProviderType providerType, List<MapProviderData> result, CancellationToken cancellationToken)
        {
            foreach ((FileSystemPath, string, string) pathTuple in paths)
            {
                // Count marks a path whose text contains no profile name. The match is a substring
                // test in enum order and the first hit wins, so a path containing two profile
                // names takes the earlier enum value.
                ContentProfileType contentProfile = ContentProfileType.Count;
                for (int i = 0; i < EnumUtility<ContentProfileType>.Count; ++i)
                {
                    if (pathTuple.Item1.Path.Contains(EnumUtility<ContentProfileType>.Names[i]))
                    {
                        contentProfile = EnumUtility<ContentProfileType>.Values[i];
                        break;
                    }
                }
                

                // The name is the file name without its extension, which is the key
                // GetFilePathFromLocalDownloadedName matches later. The path is resolved by the
                // file system manager one entry at a time, sequentially.
                result.Add(new MapProviderData()
                {
                    name = Path.GetFileNameWithoutExtension(pathTuple.Item1.Path.ToString()),
                    path = await _fileSystemManager.ResolvePath(pathTuple.Item1, cancellationToken),
                    type = providerType,
                    contentProfile = contentProfile,
                    modIdentifier = pathTuple.Item2,
                    latestVersion = pathTuple.Item3
                });

            }
        }
        
        /// <summary>
        /// The name is first turned back into a file path by re-listing downloaded levels. A name
        /// with no match throws there, before any metadata is read.
        /// </summary>
        private async UniTask<AdventureMapMetadata> GetLocalDownloadedLevelMetadata(string fileName, CancellationToken cancellationToken = default)
        {
            FileSystemPath filePath = await GetFilePathFromLocalDownloadedName(fileName, cancellationToken);
            
            return await _localLevelSerializer.LoadMetadata(filePath, cancellationToken);
        }
        
        /// <summary>
        /// Same lookup as the metadata variant, then the same load-and-filter sequence as
        /// GetLocalLevel, applied to the found path.
        /// </summary>
        private async UniTask<MapFormat> GetLocalDownloadedLevel(string fileName, bool ensureCompability, CancellationToken cancellationToken = default)
        {
            FileSystemPath filePath = await GetFilePathFromLocalDownloadedName(fileName, cancellationToken);
            
            MapFormat map = await _localLevelSerializer.Load(filePath, cancellationToken, ensureCompability);
            await _profanityCacheManager.ApplyProfanityFilter(filePath, map, cancellationToken);
            return map;
        }
        
        /// <summary>
        /// Only extensionless file names are compared, so an input of "maps/foo.x" matches a listed
        /// ".../foo.y" because both reduce to "foo". The first match in listing order wins. Every
        /// call re-lists all downloaded levels.
        /// </summary>
        private async UniTask<FileSystemPath> GetFilePathFromLocalDownloadedName(string path, CancellationToken cancellationToken)
        {
            path = Path.GetFileNameWithoutExtension(path);
            using (ListPool<(FileSystemPath, string, string)>.Get(out var paths))
            {
                await LocalDownloadedProvider.ListAllLevels(paths, cancellationToken);
                foreach((FileSystemPath, string, string) levelPath in paths)
                {
                    if (Path.GetFileNameWithoutExtension(levelPath.Item1.Path.ToString()) == path)
                    {
                        return levelPath.Item1;
                    }
                }
                
                // Thrown only after every listed downloaded level has been checked without a name
                // match.
                throw new FileNotFoundException($"Could not find a locally downloaded level with name \"{path}\".", nameof(path));
            }
        }

        /// <summary>
        /// The generator's full list is awaited on the Update timing and appended to results
        /// unchanged.
        /// </summary>
        public async UniTask GetRandomLevelsData(List<MapProviderData> results, CancellationToken cancellationToken = new CancellationToken())
        {
            MapProviderData[] levelsData = await _randomMapGenerator.GetAllRandomMapsData().ToUniTask(PlayerLoopTiming.Update, cancellationToken);
            results.AddRange(levelsData);
        }
    }
}
