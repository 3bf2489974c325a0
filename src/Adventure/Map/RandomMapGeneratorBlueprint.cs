/*
 * Holds one parsed random-map blueprint as read-only values and finds its regions by id. The
 * constructor turns the version text into a System.Version, so versions compare by number rather
 * than as text: 1.10 counts as newer than 1.9.
 */
using System;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// A resolved blueprint: the starting resources and the regions whose entries fill a random
    /// map.
    /// </summary>
    public class RandomMapGeneratorBlueprint : IRandomMapGeneratorBlueprint
    {
        public string identifier { get; }
        public string name { get; }
        public bool enabled { get; }
        public Version version { get; }
        public TeamResourcesState startingResources { get; }
        public RandomMapGeneratorBlueprintRegion[] regions { get; }

        public RandomMapGeneratorBlueprint(string identifier, string name, bool enabled, string version, TeamResourcesState startingResources, RandomMapGeneratorBlueprintRegion[] regions)
        {
            this.identifier = identifier;
            this.name = name;
            this.enabled = enabled;
            // System.Version needs at least two numeric parts, so text such as "1" or "1.x" throws
            // here and yields no blueprint.
            this.version = new Version(version);
            this.startingResources = startingResources;
            this.regions = regions;
        }

        /// <summary>
        /// A linear scan using ordinal string equality; when ids repeat, the first region in array
        /// order wins.
        /// </summary>
        public bool TryGetRegion(string identifier, out RandomMapGeneratorBlueprintRegion region)
        {
            for (int i = 0; i < regions.Length; i++)
            {
                if (regions[i].id == identifier)
                {
                    region = regions[i];
                    return true;
                }
            }

            region = default;
            return false;
        }
    }
}
