using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Moves the game camera: glides to or snaps to a position, or moves just enough to bring a
    /// position into view.
    /// </summary>
    public interface ICameraController
    {
        ICamera Camera { get; }
        bool IsMoving { get; }

        void MoveToPosition(Vector3 position);
        void MoveToPosition(Vector3 position, bool disableSmallMovements, Vector3 offset, bool forced = false);
        void MoveToIncludePosition(Vector3 position, bool forced = false);
    }
}
