/*
 * Stamp entries per level and per wall level, indexed by level minus one and clamped.
 */
using System;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class StampComponentStaticData : IMapEntityComponentStaticData
    {
        public StampEntry[] levels;
        public StampEntry[] walls;
    }
}
