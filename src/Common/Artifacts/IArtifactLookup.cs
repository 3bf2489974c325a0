/*
 * Queries artifacts by ArtifactTypes: text, visuals, drop flag, slot, power level and its colour,
 * bacterias, tooltip details, availability and random selection by tier and category. Several
 * queries have overloads taking either a type or an already fetched IArtifactDataDefinition, so a
 * caller holding either can use them.
 */
using System.Collections.Generic;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Common.Artifacts
{
    public interface IArtifactLookup
    {
        string GetLocalizedName(ArtifactTypes type);
        string GetLocalizationNameKey(ArtifactTypes type);
        string GetLocalizedDescription(ArtifactTypes type);
        GameObject GetPrefab(ArtifactTypes type);
        Sprite GetIcon(ArtifactTypes type);
        bool GetCanDrop(ArtifactTypes type);
        Color GetPowerLevelColor(ArtifactTypes type);

        IArtifactDataDefinition GetDefinition(ArtifactTypes type);
        IEnumerable<IArtifactDataDefinition> GetAll();

        ArtifactSlot GetSlot(ArtifactTypes type);
        /// <summary>
        /// The second overload takes the definition directly instead of looking it up by type.
        /// </summary>
        int GetPowerLevel(ArtifactTypes type);
        int GetPowerLevel(IArtifactDataDefinition definition);

        /// <summary>
        /// Returns an array, while IArtifactDataDefinition.Bacterias is a List.
        /// </summary>
        ArtifactBacteriaRef[] GetBacterias(ArtifactTypes type);

        ArtifactDetails GetDetails(IArtifactState state, BacteriaCasterInformation casterInformation, ICommandProcessor commandProcessor = null);
        ArtifactDetails GetDetails(ArtifactTypes type, ICommandProcessor commandProcessor = null);

        /// <summary>
        /// GetRandom takes only an int seed. GetRandomFallback takes the candidate set, a MinMax
        /// power range and a caller-supplied System.Random, so reusing one Random continues its
        /// sequence across calls.
        /// </summary>
        ArtifactTypes GetRandom(int randomSeed, ArtifactTier tier, ArtifactCategory category);
        ArtifactTypes GetRandomFallback(IEnumerable<IArtifactDataDefinition> allArtifacts,
            ArtifactCategory category, MinMax powerRange, System.Random rng);

        /// <summary>
        /// Gives the MinMax range for a tier, the same kind of range that GetRandomFallback
        /// accepts.
        /// </summary>
        MinMax GetTierRange(ArtifactTier tier);

        bool IsAvailable(ArtifactTypes type);
        bool IsAvailable(IArtifactDataDefinition definition);
    }
}
