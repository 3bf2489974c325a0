/*
 * Exposes fog grid width and height, a byte fog value per cell, visibility tests by coordinates or
 * Vector2Int, a mode, a visible toggle and an update callback.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IFogManager
    {
        int width { get; }
        int height { get; }
        Action onFogUpdated { get; set; }
        byte GetFog(int x, int y);
        FogManagerState State { get; set; }
        bool Visible { get; set; }
        bool IsVisible(int positionX, int positionY);
        bool IsVisible(Vector2Int position);
    }
}
