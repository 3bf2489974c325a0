using System;
using SongsOfConquest.Client.Grid;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Look of one grid overlay tile: kind, blending, colour and where it sits in the world.
    /// </summary>
    [Serializable]
    public struct GridPoint
    {
        public GridType Type;
        public GridBlend Blend;
        public Color Color;
        public float3 WorldPosition;
        public float3 WorldOrigin;
        public float scale;
        public float secondaryScale;
        public float alphaModifier;
        public float groundOffset;
    }
}
