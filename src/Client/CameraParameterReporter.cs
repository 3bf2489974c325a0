/*
 * Pushes a float to the sound manager under the CameraDistanceToGround RTCP parameter name each
 * time Report is called.
 */
using Fennelia.Sound;
using System;

namespace SongsOfConquest.Client
{
    public class CameraParameterReporter
    {
        private const string _cameraDistanceToGroundName = "CameraDistanceToGround";
        private readonly ISoundManager _soundManager;

        public CameraParameterReporter(ISoundManager soundManager)
        {
            // A null sound manager fails here at construction rather than later on the first
            // Report.
            _soundManager = soundManager ?? throw new ArgumentNullException(nameof(soundManager));
        }

        /// <summary>
        /// The argument is named time, but it is sent unchanged as the camera distance parameter
        /// value.
        /// </summary>
        public void Report(float time)
        {
            _soundManager.SetRTCPValue(_cameraDistanceToGroundName, time);
        }
    }
}
