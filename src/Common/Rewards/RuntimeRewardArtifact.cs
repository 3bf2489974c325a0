/*
 * Fixed-artifact payload that ExtractReward fills from RuntimeRewardData.ArtifactReward.
 */
using System;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardArtifact
    {
        public ArtifactTypes Artifact;
    }
}
