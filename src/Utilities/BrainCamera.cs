using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// The main engine camera seen through ICamera. A fade only keeps its target opacity (0 shown,
    /// 1 black) and returns its duration, since nothing is drawn.
    /// </summary>
    public class BrainCamera : ICamera
    {
        private readonly Camera _camera;
        private readonly CameraBrain _brain;

        public BrainCamera(Camera camera, CameraBrain brain)
        {
            _camera = camera;
            _brain = brain;
        }

        /// <summary>The black cover over the view: 0 none, 1 fully black (after a fade out).</summary>
        public float FadeAmount { get; private set; }

        public Vector3 Position => _camera.transform.position;

        public Camera GetUnityCamera() => _camera;

        public Vector3 WorldToScreenPoint(Vector3 worldPoint) => _camera.WorldToScreenPoint(worldPoint);
        public Vector3 WorldToViewportPoint(Vector3 worldPoint) => _camera.WorldToViewportPoint(worldPoint);
        public Vector3 ScreenToWorldPoint(Vector3 screenPoint) => _camera.ScreenToWorldPoint(screenPoint);
        public Vector3 ScreenToViewPortPoint(Vector3 screenPoint) => _camera.ScreenToViewportPoint(screenPoint);
        public Vector3 ViewportToWorldPoint(Vector3 viewportPoint) => _camera.ViewportToWorldPoint(viewportPoint);
        public Ray ScreenPointToRay(Vector3 screenPoint) => _camera.ScreenPointToRay(screenPoint);
        public Ray ViewportPointToRay(Vector3 viewportPoint) => _camera.ViewportPointToRay(viewportPoint);

        public float StartFade(FadeDirection direction, float duration)
        {
            FadeAmount = direction == FadeDirection.FadeOut ? 1f : 0f;
            return Mathf.Max(0f, duration);
        }

        public void StopCinemachineBlending()
        {
            _brain?.StopBlending();
        }
    }
}
