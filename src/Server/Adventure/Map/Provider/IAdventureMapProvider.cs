/*
 * Loads adventure maps and their metadata from a MapProviderData descriptor, and lists the
 * descriptors available from internal skirmish, local and random sources. The listing methods
 * return no value, so they report only through the caller's results list. A separate subprovider
 * for downloaded local maps is plugged in through a settable property.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{

    public interface IAdventureMapProvider
    {
        public IAdventureMapSubprovider LocalDownloadedProvider { get; set; }

        UniTask<AdventureMapMetadata> GetLevelMetadata(MapProviderData data, CancellationToken cancellationToken = default);
        /// <summary>
        /// The player factions travel with the descriptor, and ensureCompability defaults to true,
        /// as it does in the serializers' load methods.
        /// </summary>
        UniTask<MapFormat> GetLevel(MapProviderData data, FactionTypes[] playerFactions, CancellationToken cancellationToken = default, bool ensureCompability = true);
        UniTask GetInternalSkirmishLevelsData(List<MapProviderData> results, CancellationToken cancellationToken = default);
        UniTask GetLocalLevelsData(List<MapProviderData> results, CancellationToken cancellationToken = default);
        UniTask GetRandomLevelsData(List<MapProviderData> results, CancellationToken cancellationToken = default);
    }
}
