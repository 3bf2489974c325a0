using System.Collections.Generic;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Data shared by every instance of the same blueprint; per-map values live in the overridable
    /// data.
    /// </summary>
    public class ClaimableComponentStaticData : IMapEntityComponentStaticData
    {
        /// <summary>
        /// The key to the sound that is being played when the menu opens.
        /// </summary>
        public string SoundKey;

        /// <summary>
        /// Holds information on how much resources, or what specific resources a commander and/or a team will get,
        /// when they claim or capture a town/building/etc.  
        /// </summary>
        /// <remarks>
        /// If we end up wanting to have different numbers for claims and captures, it should reside here:
        /// </remarks>
        public List<ClaimableComponent.RewardForFactionMapping> Rewards;
    }
}
