using System;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// The camera's side of the camera signals: what game logic asked of the camera, and the
    /// camera's report that it reached a position it was sent to.
    /// </summary>
    public interface ICameraSignalsInternal
    {
        /// <summary>Raised to move the camera to a position (forced: even if the player moves it).</summary>
        event Action<Vector3, bool> OnMoveToPosition;

        event Action<Vector3> OnSnapToPosition;

        /// <summary>Raised to fade to or from black over a duration, then show a camera focus point.</summary>
        event Action<FadeDirection, float, string> OnFadeToBlack;

        void SignalPositionReached();
    }
}
