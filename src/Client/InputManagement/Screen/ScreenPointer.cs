/*
 * Turns a per-frame position and down flag into press, hold, click and release events. On the
 * frame the button goes down it raises OnStart and records where and when. While the button is
 * held, moving beyond PanDistance marks a pan, and staying for HoldTime raises OnHold once. On
 * release, OnClick fires only if neither a pan nor a hold happened, and OnEnd then follows.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement.Screen
{
    /// <summary>
    /// A pointer button fed once a frame from the input source.
    /// </summary>
    public class ScreenPointer : IScreenPointer
    {
        /// <summary>
        /// Seconds after the press before a press that has not panned counts as a hold.
        /// </summary>
        public const float HoldTime = 0.4f;
        /// <summary>
        /// How far, in position units, the pointer may move from the press point before the press
        /// becomes a pan.
        /// </summary>
        public const float PanDistance = 8f;

        private Vector2 _pressPosition;
        private float _pressTime;
        private bool _holdSent;

        public Vector2 Position { get; private set; }
        public Vector2 Delta { get; private set; }
        public bool IsActive { get; private set; }
        public bool BecameActiveThisFrame { get; private set; }
        public bool IsHolding { get; private set; }
        public bool IsPanning { get; private set; }
        public bool IsOverUI { get; private set; }
        public bool IsOverGameWindow { get; private set; } = true;
        public bool WasActivatedOverUI { get; private set; }

        public event Action OnStart;
        public event Action OnClick;
        public event Action OnHold;
        public event Action OnEnd;

        /// <summary>Takes this frame's state of the pointer and raises the events it causes.</summary>
        public void Update(Vector2 position, bool isDown, bool isOverUI, bool isOverGameWindow, float time)
        {
            // Delta is measured from last frame's position, whether or not the button is down.
            Delta = position - Position;
            Position = position;
            IsOverUI = isOverUI;
            IsOverGameWindow = isOverGameWindow;
            BecameActiveThisFrame = false;

            if (isDown && !IsActive)
            {
                IsActive = true;
                BecameActiveThisFrame = true;
                WasActivatedOverUI = isOverUI;
                _pressPosition = position;
                _pressTime = time;
                _holdSent = false;
                IsHolding = false;
                IsPanning = false;
                OnStart?.Invoke();
                // Returns early, so the pan and hold checks start on the next frame.
                return;
            }

            if (isDown)
            {
                // Once panning, the press can no longer become a hold, even if the pointer moves
                // back. Example: pressed at (0,0), a frame at (6,6) is about 8.49 away, which is
                // over 8, so the press pans.
                if (!IsPanning && (position - _pressPosition).magnitude > PanDistance)
                {
                    IsPanning = true;
                }
                // With HoldTime 0.4, a press made at time 1.0 becomes a hold on the first frame
                // with time 1.4 or later.
                if (!IsPanning && time - _pressTime >= HoldTime)
                {
                    IsHolding = true;
                    if (!_holdSent)
                    {
                        _holdSent = true;
                        OnHold?.Invoke();
                    }
                }
                return;
            }

            if (IsActive)
            {
                // Decided before the flags are reset below.
                bool wasClick = !IsPanning && !IsHolding;
                IsActive = false;
                IsHolding = false;
                IsPanning = false;
                if (wasClick)
                {
                    OnClick?.Invoke();
                }
                OnEnd?.Invoke();
            }
        }
    }
}
