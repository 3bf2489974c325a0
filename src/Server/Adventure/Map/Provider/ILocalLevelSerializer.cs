using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Common.Adventure.Map;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    /// <summary>
    /// Reads and writes level files on local storage.
    /// </summary>
    public interface ILocalLevelSerializer
    {
        FileSystemPath GetFilePath(LevelType levelType, string mapName);

        /// <summary>
        /// The overload without mapName takes the name from the map.
        /// </summary>
        UniTask Save(LevelType levelType, MapFormat map, AdventureMapFormatImage minimap, int numberOfHumanPlayers, int numberOfAIPlayers, CancellationToken cancellationToken = default);
        UniTask Save(LevelType levelType, string mapName, MapFormat map, AdventureMapFormatImage minimap, int numberOfHumanPlayers, int numberOfAIPlayers, CancellationToken cancellationToken = default);

        /// <summary>
        /// List adds matching paths to results.
        /// </summary>
        UniTask List(FileSystemPath path, List<FileSystemPath> results, CancellationToken cancellationToken = default);
        UniTask List(LevelType levelType, List<FileSystemPath> results, CancellationToken cancellationToken = default);

        /// <param name="ensureCompability">Enables some bootstrap code that makes this map compatible with this game version,
        /// for example, predicts tiles that need to be added from a newer version and fills them in with data from an older one,
        /// generally for DLC/Training and portraits; this is a generic case handler so some fixes might happen though</param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        UniTask<MapFormat> Load(FileSystemPath path, CancellationToken cancellationToken = default, bool ensureCompability = true);
        UniTask<AdventureMapMetadata> LoadMetadata(FileSystemPath path, CancellationToken cancellationToken = default);

        /// <summary>
        /// The BlockingUnsafe loaders run synchronously, so calling them on the main thread stalls
        /// the frame until the read finishes.
        /// </summary>
        MapFormat LoadBlockingUnsafe(FileSystemPath path);
        AdventureMapMetadata LoadMetadataBlockingUnsafe(FileSystemPath path);
        UniTask<bool> Exists(LevelType levelType, string name, CancellationToken cancellationToken = default);
        /// <summary>
        /// Builds the bytes that are written, including the minimap and player counts.
        /// </summary>
        UniTask<byte[]> PrepareMapFormatForSaving(MapFormat map, AdventureMapFormatImage minimap, int numberOfHumanPlayers, int numberOfAIPlayers, CancellationToken cancellationToken = default);
    }
}
