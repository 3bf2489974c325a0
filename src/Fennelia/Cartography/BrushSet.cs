/*
 * Serializable named group of tile, chunk and world brushes, with a flag that marks it as blocking
 * travel.
 */
using System;

namespace Fennelia.Cartography
{
    [Serializable]
    public struct BrushSet
    {
        public string name;
        public bool hidden;
        public bool isBlocking;
        
        public TileBrush[] tileBrushes;
        public ChunkBrush[] chunkBrushes;
        public WorldBrush[] worldBrushes;

        /// <summary>
        /// A blocking set costs infinity and any other set costs nothing.
        /// </summary>
        public float GetTravelCost() => isBlocking ? float.PositiveInfinity : 0f;
    }
}
