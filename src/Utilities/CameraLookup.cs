using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// Looks up the scene's main camera each time (the scene may change it) and keeps one brain
    /// and one wrapper per camera.
    /// </summary>
    public class CameraLookup : ICameraLookup
    {
        private Camera _camera;
        private CameraBrain _brain;
        private BrainCamera _brainCamera;

        public ICamera GetBrainCamera()
        {
            Refresh();
            return _brainCamera;
        }

        public CameraBrain GetBrain()
        {
            Refresh();
            return _brain;
        }

        private void Refresh()
        {
            var main = Camera.main;
            if (main == _camera)
            {
                return;
            }
            _camera = main;
            if (main == null)
            {
                _brain = null;
                _brainCamera = null;
                return;
            }
            _brain = new CameraBrain();
            _brainCamera = new BrainCamera(main, _brain);
        }
    }
}
