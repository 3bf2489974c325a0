using System;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardBacteria
    {
        public BacteriaTypes Type;

        /// <remarks>
        /// this will become null when loading older content, needs to be validated after loading from manifest
        /// </remarks>
        public BacteriaDuration Duration;

        /// <summary>
        /// Older content has no stored Duration, so that case falls back to a permanent duration. A
        /// copy is returned so that callers cannot change the stored definition.
        /// </summary>
        public BacteriaDuration GetDuration()
        {
            return Duration != null ? Duration.Copy() : new BacteriaDuration(BacteriaDurationType.Permanent);
        }
    }
}
