/*
 * Keeps the audio listener on the terrain point under the center of the view, raised by a
 * configured offset. Initialize creates a follow object and hands it to the listener controller.
 * Tick re-aims that object whenever the camera has moved, and zoom changes re-aim it too. Dispose
 * undoes each of these steps.
 */
using System;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.UI;
using Fennelia.Cartography;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// This will keep the audio listener following the center of the screen's
    /// position on the terrain!
    /// </summary>
    public class AudioListenerPositioner : IInitializable, IDisposable, ITickable
    {
        [Serializable]
        public class Settings
        {
            public float3 ListenerOffset = float3.zero;
            [Range(0,1)]
            public float VerticalInterpolationFactor = 0.2f;
        }
        
        private IAudioListenerController _listenerController;
        private ICameraLookup _cameraLookup;
        private ICartographyConverter _cartographyConverter;
        private UnityTransform _cameraFollow;
        private Settings _settings;
        /// <summary>
        /// Starts at negative infinity so that the first Tick differs from any camera position and
        /// places the listener at once.
        /// </summary>
        private Vector3 _previousPosition = Vector3.negativeInfinity;

        [Inject]
        public AudioListenerPositioner(IAudioListenerController listenerController, ICameraLookup cameraLookup,
            ICartographyConverter cartographyConverter, Settings settings)
        {
            _listenerController = listenerController;
            _cameraLookup = cameraLookup;
            _cartographyConverter = cartographyConverter;
            _settings = settings;
        }

        public void Initialize()
        {
            var child = new GameObject("AudioListenerFollowTarget");
            _cameraFollow = child.AddComponent<UnityTransform>();
            _listenerController.SetFollowTransform(_cameraFollow);
            CameraZoomer.OnZoomChanged += Refresh;
        }

        public void Tick()
        {
            if (_cameraLookup.GetBrainCamera().Position != _previousPosition)
            {
                Refresh();
            }
        }

        public void Dispose()
        {
            CameraZoomer.OnZoomChanged -= Refresh;
            _listenerController.SetFollowTransform(null);
            if (_cameraFollow != null)
            {
                // Destroys the whole GameObject made in Initialize, not just the component.
                GameObject.Destroy(_cameraFollow.MonoTransform.gameObject);
                _cameraFollow = null;
            }
        }

        /// <summary>
        /// Casts a ray through the viewport center against the map and needs Initialize to have
        /// created the follow object. A miss leaves both the follow object and the stored camera
        /// position unchanged, so Tick tries again next frame.
        /// </summary>
        private void Refresh()
        {
            var camera = _cameraLookup.GetBrainCamera();
            var screenRay = camera.ViewportPointToRay(new Vector2(0.5f, 0.5f));
            if (_cartographyConverter.Raycast(screenRay, out float3 hitPoint))
            {
                _cameraFollow.Position = hitPoint + CalculateOffset(camera);
                _previousPosition = _cameraLookup.GetBrainCamera().Position;
            }
        }

        /// <summary>
        /// Adds a vertical lift that grows with camera height. Mathf.Lerp clamps t to 0..1, so the
        /// lift is height times factor: a camera at y 50 with factor 0.2 lifts the listener by 10,
        /// on top of ListenerOffset.
        /// </summary>
        private float3 CalculateOffset(ICamera camera)
        {
            return _settings.ListenerOffset 
                   + new float3(0, Mathf.Lerp(0, camera.Position.y, _settings.VerticalInterpolationFactor), 0);
        }
    }
}
