/*
 * Random artifact request holding a tier (Random by default) and a category, plus a seed that
 * ExtractReward writes into each copy it returns.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardRandomArtifact
    {
        public ArtifactTier Tier = ArtifactTier.Random;
        public ArtifactCategory Category;

        [HideInInspector]
        public int RandomSeed;
    }
}
