/*
 * Serialized per-entity settings for a random-map stamp: a road flag and two stamp entries.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class RandomMapStampComponentOverrideableData : IMapEntityComponentOverridableData
    {
        public bool tryConnectToRoads;
        public StampEntry entry;
        public StampEntry softBlock;
    }
}
