using System;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement.Screen
{
    /// <summary>
    /// One pointer button on the screen and the events of its press, click, hold and release.
    /// </summary>
    public interface IScreenPointer
    {
        Vector2 Position { get; }
        Vector2 Delta { get; }
        bool IsActive { get; }
        bool BecameActiveThisFrame { get; }
        bool IsHolding { get; }
        bool IsPanning { get; }
        bool IsOverUI { get; }
        bool IsOverGameWindow { get; }
        bool WasActivatedOverUI { get; }

        event Action OnStart;
        event Action OnClick;
        event Action OnHold;
        event Action OnEnd;
    }
}
