/*
 * Supplies artifact definitions: the full data list, per-type audio-visual and data definitions, a
 * colour for a power level, tier ranges, and a type's power level resolved against an IGameConfig.
 */
using System.Collections.Generic;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Artifacts
{
    public interface IArtifactManifest
    {
        List<IArtifactDataDefinition> GetAll();
        IArtifactAVDefinition GetAudioVisual(ArtifactTypes type);
        IArtifactDataDefinition GetData(ArtifactTypes type);
        Color GetColorForPowerLevel(int powerLevel);
        MinMax GetTierRange(ArtifactTier tier);

        int GetPowerLevel(ArtifactTypes type, IGameConfig gameConfig);
    }
}
