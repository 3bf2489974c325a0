/*
 * Picks an artifact type from a seed, a tier and a category, so the same seed and data give the
 * same result. It uses the lookup for tier power ranges, power levels and availability. GetRandom
 * chooses evenly among allowed artifacts whose power lies in the tier's range, and falls back to
 * GetRandomFallback when none do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Artifacts
{
    public class ArtifactRandomizer
    {
        private readonly IArtifactLookup _lookup;

        public ArtifactRandomizer(IArtifactLookup lookup)
        {
            _lookup = lookup;
        }
        
        public ArtifactTypes GetRandom(int randomSeed, ArtifactTier tier, ArtifactCategory category = ArtifactCategory.Any)
        {
            var rnd = new Random(randomSeed);

            var powerRange = _lookup.GetTierRange(tier);

            bool IsWithinPowerRange(IArtifactDataDefinition definition)
            {
                return powerRange.IsWithinRange(_lookup.GetPowerLevel(definition));
            }

            var allDefinitions = _lookup.GetAll().ToArray();

            // Get number of options for this tier and category
            var totalOptions = 0;
            foreach (var definition in allDefinitions)
            {
                if (IsAllowed(category, definition) && IsWithinPowerRange(definition))
                {
                    totalOptions++;
                }
            }

            if (totalOptions > 0)
            {
                // The first draw is discarded and the second picks the option. Removing either
                // call would change which artifact every seed yields.
                rnd.Next(totalOptions);
                var option = rnd.Next(totalOptions);

                // Walks the same filtered sequence again and returns the match at position option,
                // counting from 0.
                foreach (var definition in allDefinitions)
                {
                    if (IsAllowed(category, definition) && IsWithinPowerRange(definition))
                    {
                        if (option == 0)
                        {
                            return (ArtifactTypes) definition.Id;
                        }

                        option--;
                    }
                }
            }

            return GetRandomFallback(allDefinitions, category, powerRange, rnd);
        }
        
        /// <summary>
        /// Prefers allowed artifacts at or below the range's maximum, strongest first. If there are
        /// none, it takes all allowed artifacts, weakest first. It then picks at random among the
        /// first five; with 3 candidates, an index from 0 to 2. At least one allowed artifact must
        /// exist.
        /// </summary>
        public ArtifactTypes GetRandomFallback(IEnumerable<IArtifactDataDefinition> allArtifacts, ArtifactCategory category, MinMax powerRange, Random rng)
        {
            // Sort by strongest artifacts that match criteria
            var strongestArtifacts = allArtifacts
                .Where(def => _lookup.GetPowerLevel(def) <= powerRange.max && IsAllowed(category, def))
                .Select(def => (ArtifactTypes) def.Id)
                .OrderByDescending(_lookup.GetPowerLevel)
                .ToArray();

            if (strongestArtifacts.Length == 0)
            {
                // Sort by weakest artifacts that match criteria
                strongestArtifacts = allArtifacts
                    .Where(def => IsAllowed(category, def))
                    .Select(def => (ArtifactTypes) def.Id)
                    .OrderBy(_lookup.GetPowerLevel)
                    .ToArray();
            }
			
            // Take one of the strongest N artifacts available for this tier
            return strongestArtifacts[rng.Next(Math.Min(strongestArtifacts.Length, 5))];
        }

        /// <summary>
        /// An artifact is allowed when it is not Unlisted, matches the category (or the category is
        /// Any), and the lookup reports it available.
        /// </summary>
        private bool IsAllowed(ArtifactCategory category, IArtifactDataDefinition def)
        {
            return def.Category != ArtifactCategory.Unlisted && 
                   (category == ArtifactCategory.Any || def.Category == category) &&  
                   _lookup.IsAvailable(def);
        }
    }
}
