using Fennelia.MapGenerator;
using System;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// The objects, count and direction arrays are separate parallel fields.
    /// </summary>
    [Serializable]
    public struct RandomMapGeneratorBlueprintEntryChild
    {
        public AdventureMapEntities[] objects;
        public int[] count;
        public Direction[] direction;
    }

    public enum RandomMapGeneratorBlueprintEntryType
    {
        /// <summary>
        /// Synced is 0 and is the default.
        /// </summary>
        Synced = 0,
        Random
    }

    public enum SearchDirection
    {
        Outward,
        Inward
    }

    public enum RandomMapGeneratorBlueprintLocationType
    {
        Any,
        OutInTheOpen,
        NearMapEdge,
        NearRegionEdge,
        NearAreaEdge,
        Corner,
        Edge,
        NearRoad
    }
}
