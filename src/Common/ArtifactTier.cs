/*
 * Artifact tiers Low to High as 0 to 2, with Random set apart at 10.
 */
using System;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common
{
    public enum ArtifactTier
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Random = 10,
    }
}
