/*
 * Stores and reads adventure levels as .bytes files under the primary user's Levels/<levelType>
 * folder. Saving writes the minimap and player counts into the map's metadata, calls
 * PurgeUnsetFields on each entity, serializes the map to JSON, compresses it and writes the bytes.
 * Loading accepts either raw JSON or compressed bytes: it first tries the bytes as text and parses
 * them when both markers are present, and decompresses otherwise. Full loads can run the
 * compatibility manager, while a metadata-only path parses a reduced type. The blocking variants
 * read straight from disk and need the local file system manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure.Map;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    public class LocalLevelSerializer : ILocalLevelSerializer
    {
        /// <summary>
        /// GetFilePath appends this extension, and List searches with a matching "*.bytes" pattern,
        /// so the two must stay in step for saved levels to be listed.
        /// </summary>
        private const string FILE_ENDING = ".bytes";
        private readonly IFileSystemManager _fileSystemManager;
        private readonly ICompressionUtility _compressionUtility;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IAsyncTaskProcessor _asyncTaskProcessor;
        private readonly IMapCompatibilityManager _mapCompatibilityManager;

        [Inject]
        public LocalLevelSerializer(IFileSystemManager fileSystemManager, ICompressionUtility compressionUtility,
            IJsonSerializer jsonSerializer, IAsyncTaskProcessor asyncTaskProcessor,
            IMapCompatibilityManager mapCompatibilityManager)
        {
            _fileSystemManager = fileSystemManager;
            _compressionUtility = compressionUtility;
            _jsonSerializer = jsonSerializer;
            _asyncTaskProcessor = asyncTaskProcessor;
            _mapCompatibilityManager = mapCompatibilityManager;
        }

        /// <summary>
        /// List searches this folder, including all its subfolders.
        /// </summary>
        private FileSystemPath GetDirectoryPath(LevelType levelType) =>
            FileSystemPath.ForPrimaryUser($"Levels/{levelType}");

        /// <summary>
        /// Folder parts and any extension on mapName are dropped before .bytes is added, so
        /// "Forest.json" and "Forest" both resolve to Levels/&lt;type&gt;/Forest.bytes.
        /// </summary>
        public FileSystemPath GetFilePath(LevelType levelType, string mapName) =>
            FileSystemPath.ForPrimaryUser($"Levels/{levelType}/{Path.GetFileNameWithoutExtension(mapName)}{FILE_ENDING}");

        /// <summary>
        /// Takes the file name from the map's own PathName metadata.
        /// </summary>
        public UniTask Save(LevelType levelType, MapFormat map, AdventureMapFormatImage minimap, int numberOfHumanPlayers, int numberOfAIPlayers, CancellationToken cancellationToken)
        {
            return Save(levelType, map.Metadata.PathName, map, minimap, numberOfHumanPlayers, numberOfAIPlayers, cancellationToken);
        }

        public async UniTask Save(LevelType levelType, string mapName, MapFormat map, AdventureMapFormatImage minimap, int numberOfHumanPlayers, int numberOfAIPlayers, CancellationToken cancellationToken)
        {
            var path = GetFilePath(levelType, mapName);

            byte[] bytes = await PrepareMapFormatForSaving(map, minimap, numberOfHumanPlayers, numberOfAIPlayers, cancellationToken);

            await _fileSystemManager.WriteBytes(path, bytes, cancellationToken);
        }

        /// <summary>
        /// Mutates the caller's map in place. The metadata fields are overwritten and entity fields
        /// are purged before serialization, so those changes remain after the call. For example, 0
        /// human and 3 AI players are stored as HumanPlayers 1, AIPlayers 3, Players -1.
        /// </summary>
        public async UniTask<byte[]> PrepareMapFormatForSaving(MapFormat map, AdventureMapFormatImage minimap, int numberOfHumanPlayers, int numberOfAIPlayers, CancellationToken cancellationToken)
        {
            map.Metadata.Image = minimap;
            map.Metadata.HumanPlayers = numberOfHumanPlayers;
            map.Metadata.AIPlayers = numberOfAIPlayers;

            if (map.Metadata.HumanPlayers == 0)
            {
                //Player count can't be 0.
                map.Metadata.HumanPlayers = 1;
            }

            // Players is always saved as -1, whatever the inputs. The counts are carried by
            // HumanPlayers and AIPlayers.
            map.Metadata.Players = -1;

            foreach (var mapEntityFormat in map.Contents.MapEntities)
            {
                mapEntityFormat.PurgeUnsetFields();
            }

            var json = _jsonSerializer.ToJson(map);

            byte[] result = null;

            // The compression callback hops to the main thread before it assigns result, so result
            // is only written there.
            _compressionUtility.CompressAsync(json).Wait(bytes =>
            {
                _asyncTaskProcessor.WaitForMainThread().Wait(() => result = bytes);
            });

            // Polls once per Update frame until the callback has stored the bytes. Cancelling
            // cancellationToken ends the wait with a cancellation exception.
            await UniTask.WaitWhile(() => result == null, PlayerLoopTiming.Update, cancellationToken);
            return result;
        }

        public UniTask List(LevelType levelType, List<FileSystemPath> results, CancellationToken cancellationToken = default) =>
            List(GetDirectoryPath(levelType), results, cancellationToken);

        /// <summary>
        /// Appends to results without clearing it, and a missing folder leaves it untouched. Any
        /// path containing "_autosave", including in a folder name, is skipped. The pooled temp
        /// list is returned when the using block ends.
        /// </summary>
        public async UniTask List(FileSystemPath path, List<FileSystemPath> results, CancellationToken cancellationToken = default)
        {
            if (await _fileSystemManager.Exists(path, cancellationToken))
            {
                using (ListPool<FileSystemPath>.Get(out var temp))
                {
                    await _fileSystemManager.GetFiles(path, temp, "*.bytes", SearchOption.AllDirectories, cancellationToken);
                    results.AddRange(temp.Where(x => !x.Path.Contains("_autosave")));
                }
            }
        }

        public UniTask<MapFormat> Load(FileSystemPath path, CancellationToken cancellationToken = default, bool ensureCompability = true)
        {
            return Load(path, Path.GetFileNameWithoutExtension(path.Path), cancellationToken, ensureCompability);
        }

        private UniTask<MapFormat> Load(FileSystemPath path, string name, CancellationToken cancellationToken, bool ensureCompability)
        {
            return LoadInternal(path, name, true, ensureCompability, cancellationToken);
        }

        /// <summary>
        /// Takes the synchronous branch of LoadInternal with compatibility enabled, and reads the
        /// result through GetAwaiter().GetResult().
        /// </summary>
        public MapFormat LoadBlockingUnsafe(FileSystemPath path) =>
            LoadInternal(path, Path.GetFileNameWithoutExtension(path.Path), false, true).GetAwaiter().GetResult();

        /// <summary>
        /// Parses the full MapFormat without the compatibility step and returns only its Metadata.
        /// It returns null when the file is absent or cannot be read.
        /// </summary>
        public MapFormat.AdventureMapMetadata LoadMetadataBlockingUnsafe(FileSystemPath path) =>
            LoadInternal(path, Path.GetFileNameWithoutExtension(path.Path), false, false).GetAwaiter().GetResult()?.Metadata;

        /// <summary>
        /// The async flag picks between reading through the file system manager and reading
        /// directly with File. A missing file gives null on either branch.
        /// </summary>
        private async UniTask<MapFormat> LoadInternal(FileSystemPath path, string name, bool async, bool ensureCompability,
            CancellationToken cancellationToken = default)
        {
            byte[] bytes;
            if (async)
            {
                if (!await _fileSystemManager.Exists(path, cancellationToken))
                    return null;

                bytes = await _fileSystemManager.LoadBytes(path, cancellationToken);
            }
            else
            {
                // A direct File read needs a real disk path, and only LocalFileSystemManager can
                // resolve one, so any other implementation throws here.
                if (_fileSystemManager is not LocalFileSystemManager localFileSystemManager)
                    throw new InvalidOperationException("The file system manager must be a LocalFileSystemManager");

                var realPath = await localFileSystemManager.ResolvePath(path, cancellationToken);
                if (!File.Exists(realPath))
                    return null;

                bytes = File.ReadAllBytes(realPath);
            }

            MapFormat result = null;

            // Treats the file as plain JSON when the decoded text contains both "Name" and "Size".
            // Any parse exception is swallowed and leaves result null, so the compressed path
            // below runs instead.
            try
            {
                var test = PlatformConstants.DEFAULT_ENCODING.GetString(bytes);
                if (test.Contains("Name") && test.Contains("Size"))
                {
                    result = _jsonSerializer.FromJson<MapFormat>(test);
                }
            }
            catch (Exception)
            {
                //Fallback
            }

            // Compressed files normally lack the markers once decoded as text, so they land here.
            // An empty decompression logs a warning and yields null.
            if (result == null)
            {
                var decompressedString = _compressionUtility.Decompress(bytes);
            
                if (string.IsNullOrEmpty(decompressedString))
                {
                    Debug.LogWarning($"Decompression of {name} when loading level lead to empty string");
                    return null;
                }
                
                result = _jsonSerializer.FromJson<MapFormat>(decompressedString);
            }

            if (result != null)
            {
                // PathName comes from the file name, not from the stored metadata, so a renamed
                // file loads under its new name.
                result.Metadata.PathName = Path.GetFileNameWithoutExtension(name);

                if (ensureCompability)
                    _mapCompatibilityManager.EnsureCompatibility(result, false);
            }

            return result;
        }

        public UniTask<MapFormat.AdventureMapMetadata> LoadMetadata(FileSystemPath path, CancellationToken cancellationToken = default) =>
            LoadMetadata(path, Path.GetFileNameWithoutExtension(path.Path), cancellationToken);

        /// <summary>
        /// Uses the same plain-or-compressed detection as LoadInternal but parses only
        /// MapFormatMetadataOnly. This path skips the compatibility step and always reads
        /// asynchronously.
        /// </summary>
        private async UniTask<MapFormat.AdventureMapMetadata> LoadMetadata(FileSystemPath fileSystemPath, string name, CancellationToken cancellationToken)
        {
            if (!await _fileSystemManager.Exists(fileSystemPath, cancellationToken))
                return null;

            byte[] bytes = await _fileSystemManager.LoadBytes(fileSystemPath, cancellationToken);


            MapFormatMetadataOnly result = null;

            try
            {
                var test = PlatformConstants.DEFAULT_ENCODING.GetString(bytes);
                if (test.Contains("Name") && test.Contains("Size"))
                {
                    result = _jsonSerializer.FromJson<MapFormatMetadataOnly>(test);
                }
            }
            catch (Exception)
            {
                //Fallback
            }

            if (result == null)
            {
                var decompressedString = _compressionUtility.Decompress(bytes);

                if (string.IsNullOrEmpty(decompressedString))
                {
                    Debug.LogWarning($"Decompression of {name} when loading level lead to empty string");
                    return null;
                }

                result = _jsonSerializer.FromJson<MapFormatMetadataOnly>(decompressedString);
            }

            // The JSON parse itself may return null, and this guard keeps the PathName assignment
            // from dereferencing it.
            if (result == null)
            {
                return null;
            }

            result.Metadata.PathName = Path.GetFileNameWithoutExtension(name);
            return result.Metadata;
        }

        /// <summary>
        /// Resolves the path with the same rule as GetFilePath, so any extension on name is
        /// ignored.
        /// </summary>
        public UniTask<bool> Exists(LevelType levelType, string name, CancellationToken cancellationToken = default)
        {
            return _fileSystemManager.Exists(GetFilePath(levelType, name), cancellationToken);
        }
    }
}
