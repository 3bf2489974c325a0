/*
 * Profanity filtering for maps and mod language files, mostly asynchronous through UniTask with
 * cancellation. ShouldFilterProfanitiesOnThisPlatform gates filtering. IsMapFiltered checks a map
 * by absolute path or FileSystemPath, optionally against a version string. ApplyProfanityFilter
 * handles either a map or a mod's language entries. QueueForProfanityFiltering enqueues a map
 * without awaiting, and DeleteProfanityFilterCache removes a map's cached result.
 */
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Common.Map;
using System.Collections.Generic;
using System.Threading;

#nullable enable

namespace SongsOfConquest.Mods
{
    public interface IProfanityCacheManager
    {
        bool ShouldFilterProfanitiesOnThisPlatform();
        UniTask<bool> IsMapFiltered(string absolutePath, CancellationToken cancellationToken);
        UniTask<bool> IsMapFiltered(FileSystemPath mapPath, CancellationToken cancellationToken);
        UniTask<bool> IsMapFiltered(FileSystemPath mapPath, string latestVersion, CancellationToken cancellationToken);
        UniTask ApplyProfanityFilter(FileSystemPath mapPath, MapFormat map, CancellationToken cancellationToken);
        UniTask ApplyProfanityFilter(string languageCode, Dictionary<string, string> languageEntries, FileSystemPath modPath, string fileName, string modVersion, CancellationToken cancellationToken);
        void QueueForProfanityFiltering(FileSystemPath mapPath, MapFormat map, string latestVersion);
        UniTask<bool> DeleteProfanityFilterCache(FileSystemPath mapPath);
    }
}
