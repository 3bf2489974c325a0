using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The camera the player looks through: its position, the conversions between world, screen
    /// and viewport points, and its fade to and from black.
    /// </summary>
    public interface ICamera
    {
        Vector3 Position { get; }

        Camera GetUnityCamera();

        Vector3 WorldToScreenPoint(Vector3 worldPoint);
        Vector3 WorldToViewportPoint(Vector3 worldPoint);
        Vector3 ScreenToWorldPoint(Vector3 screenPoint);
        Vector3 ScreenToViewPortPoint(Vector3 screenPoint);
        Vector3 ViewportToWorldPoint(Vector3 viewportPoint);
        Ray ScreenPointToRay(Vector3 screenPoint);
        Ray ViewportPointToRay(Vector3 viewportPoint);

        /// <summary>Starts fading in or out over the duration; returns the seconds until it is done.</summary>
        float StartFade(FadeDirection direction, float duration);

        /// <summary>Ends any blend between camera shots at once.</summary>
        void StopCinemachineBlending();
    }
}
