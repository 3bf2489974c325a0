/*
 * Front for cartography map management: gameplay and visual map managers, a visual converter,
 * padding, lightmap and decal cameras, minimap generation, chunk statistics, reload, and async
 * forced updates of the whole map, around a point, or between two points within a radius
 * defaulting to 1.
 */
using Fennelia.Cartography.Effects;
using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Interface to cartography map management.
    /// </summary>
    public interface ICartographyFacade
    {
        event Action OnUpdated;
        /// <summary>
        /// Unlike the OnUpdated event, this is a settable delegate that any holder can replace.
        /// </summary>
        Action OnRebuilt { get; set; }
        Texture2D GenerateMinimap();
        Color LightmapBackgroundColor { set; }
        void Reload(bool hard);
        IMapManager VisualMap { get; }
        IMapManager Map { get; }
        int4 Padding { get; }
        ICartographyConverter VisualConverter { get; }
        bool TryGetStatistics(out ChunkStatistics statistics);
        Async ForceUpdate();
        Async ForceUpdate(int2 point, int radius = 1);
        Async ForceUpdateBetween(int2 start, int2 end, int radius = 1);
        IEffectCamera LightmapCamera { get; }
        IEffectCamera DecalCamera { get; }
    }
}
