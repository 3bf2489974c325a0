/*
 * Editable map surface on top of IMap: per-tile float3 colours, a current colour index, Apply with
 * a redraw flag that defaults to true, and a callback that receives the points whose elevation
 * changed.
 */
using System;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map
{
    public interface IMapManager : IMap
    {
        float3 GetColor(Vector2Int position);
        float3 GetColor(int index);
        void SetColor(Vector2Int position, float3 color);
        int GetColorIndex();
        void SetColorIndex(int color);
        void Apply(bool redraw = true);
        Action<Vector2Int[]>? OnElevationChanged { get; set; }
    }
}
