/*
 * Contract for objects reacting to fog: handlers for fog, partial fog, visibility and frustum
 * entry, plus world position, covered tiles, view and collider bounds, a settable dirty flag,
 * status and a disposed flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IFogAffectable
    {
        void HandleIsInFog();
        void HandleIsInPartialFog();
        void HandleIsVisible();
        void HandleIsInFrustum(bool isWithinFrustum);
        Vector3 CurrentWorldPosition { get; }
        IEnumerable<Vector2Int> TilePositions { get; }
        bool HasView { get; }
        Bounds ColliderBounds { get; }
        bool IsDirty { get; set; }
        FogAffectableStatus Status { get; }
        bool IsDisposed { get; }
    }
}
