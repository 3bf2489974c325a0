/*
 * Lists every level it knows by filling the caller's list with one tuple per map: file path, level
 * URI and map name.
 */
using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{

    public interface IAdventureMapSubprovider
    {
        UniTask ListAllLevels(List<(FileSystemPath file, string mapLevelUri, string mapName)> results, CancellationToken cancellationToken = default);
    }
}
