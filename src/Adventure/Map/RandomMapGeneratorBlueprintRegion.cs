/*
 * Groups a region's blueprint entries under an id, with a fallback id, iteration count and shuffle
 * flag.
 */
namespace SongsOfConquest.Adventure.Map
{
    public struct RandomMapGeneratorBlueprintRegion
    {
        public string id;
        public string fallback;
        public int iterations;
        public bool shuffle;
        public RandomMapGeneratorBlueprintEntry[] entries;
    }
}
