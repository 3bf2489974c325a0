/*
 * Game logic calls MoveToPosition, SnapToPosition and FadeToBlack, and each raises an event that
 * the camera side subscribes to through ICameraSignalsInternal. A move's Async waits in a pending
 * list until the camera calls SignalPositionReached. If the camera subscribes after a move was
 * requested, it never sees that move.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// Carries the camera requests of game logic to the camera controller. A move completes its
    /// Async when the camera reports the position reached, or at once when no camera listens.
    /// </summary>
    public class CameraSignals : ICameraSignals, ICameraSignalsInternal
    {
        /// <summary>
        /// One position report completes every outstanding move, not just the latest.
        /// </summary>
        private readonly List<Async> _pendingMoves = new List<Async>();

        public event Action<Vector3, bool> OnMoveToPosition;
        public event Action<Vector3> OnSnapToPosition;
        public event Action<FadeDirection, float, string> OnFadeToBlack;

        public void FadeToBlack(FadeDirection direction, float duration, string cameraIdentifier)
        {
            OnFadeToBlack?.Invoke(direction, duration, cameraIdentifier);
        }

        public Async MoveToPosition(Vector3 position, bool forced)
        {
            if (OnMoveToPosition == null)
            {
                return Async.MakePrecompleted();
            }
            var async = new Async();
            // The Async is added before the event is raised, so a listener that reports the
            // position inside Invoke still completes it.
            _pendingMoves.Add(async);
            OnMoveToPosition.Invoke(position, forced);
            return async;
        }

        public void SnapToPosition(Vector3 position)
        {
            OnSnapToPosition?.Invoke(position);
        }

        public void SignalPositionReached()
        {
            // Copying and clearing first means a move added while this loop completes others waits
            // for the next report.
            var reached = _pendingMoves.ToArray();
            _pendingMoves.Clear();
            foreach (var async in reached)
            {
                // An Async already completed elsewhere is skipped, not completed twice.
                if (!async.IsCompleted)
                {
                    async.Complete();
                }
            }
        }
    }
}
