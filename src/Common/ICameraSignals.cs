using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Lets game logic direct the camera: fade to or from black, glide to a position (completes
    /// when the camera gets there) or snap to it.
    /// </summary>
    public interface ICameraSignals
    {
        void FadeToBlack(FadeDirection direction, float duration, string cameraIdentifier);
        Async MoveToPosition(Vector3 position, bool forced);
        void SnapToPosition(Vector3 position);
    }
}
