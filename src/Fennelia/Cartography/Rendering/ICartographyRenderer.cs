using System;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography.Rendering
{
    /// <summary>
    /// Keeps the terrain of a map up to date chunk by chunk and reports statistics about it.
    /// </summary>
    public interface ICartographyRenderer : IDisposable
    {
        ChunkStatistics Statistics { get; }

        void Render();

        /// <summary>
        /// Marks the whole map for rebuilding.
        /// </summary>
        void Update();

        /// <summary>
        /// Marks the chunks holding these points for rebuilding.
        /// </summary>
        void Update(int2[] positions);

        void ForceUpdate(Action onComplete);
        void ForceUpdate(int2 point, int radius, Action onComplete);
        void ForceUpdateBetween(int2 start, int2 end, int radius, Action onComplete);

        void ReloadTextureArrays();
        void ReinitializeBrushes();
        void ReloadGenerators();

        Texture2D GenerateMinimap();
    }
}
