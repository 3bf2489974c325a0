/*
 * Stores gamepad tuning for the adventure map as a Unity ScriptableObject asset: an offset for
 * dragged artifacts and a nested set of auto-aim values.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureGamepadSettings : ScriptableObject
    {
        public Vector3 dragAndDropArtifactOffset;

        public AutoAimData AutoAim;

        /// <summary>
        /// Serializable so Unity stores these values inline in the asset; the two pan timers bound
        /// how long the camera may have moved for auto-aim to stay active.
        /// </summary>
        [System.Serializable]
        public class AutoAimData
        {
            [Tooltip("Radius of the sphere cast which detects nearby objects.")]
            public float SphereCastRadius;
            [Tooltip("The minimum time in seconds the camera must have moved before activating auto-aim.")]
            public float CameraPanTimerMinThreshold;
            [Tooltip("The maximum time in seconds the camera can have moved before auto-aim becomes deactivated.")]
            public float CameraPanTimerMaxThreshold;
            [Tooltip("The duration in seconds after letting go of the camera stick before auto-aiming.")]
            public float CameraSnapGraceTime;
            [Tooltip("Additional offset in world space coordinates from the object's position to snap the camera to.")]
            public Vector3 SnapTargetOffset;
        }
    }
}
