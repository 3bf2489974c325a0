using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A pillaging component, storing artifacts with a total value of below a specified maximum to be sold for powerlevels.
    /// Placed on a building that provides full pillaging rewards when building is entered / visited.
    /// </summary>
    public interface IArtifactMarketComponent : IMapEntityComponent, IDisposable
    {
        int PowerLevelsWallet { get; set; }
        int PowerLevelsPerRestock { get; }
        int PowerLevelLimitOnItems { get; }

        /// <summary>
        /// Artifacts currently for sale, given as int ids.
        /// </summary>
        IEnumerable<int> ArtifactsForSale { get; }
        void AddArtifactsForSale(params int[] artifacts);
        void RemoveArtifacts(params int[] artifactsToRemove);
    }
}
