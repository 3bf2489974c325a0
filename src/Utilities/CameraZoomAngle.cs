using Fennelia.Cartography.CurvedWorld;
using System;
using UnityEngine;

namespace SongsOfConquest.Utilities {
    [CreateAssetMenu(fileName = "CameraZoomAngle", menuName = "Commanders/Utilities/Camera Zoom Angle")]
    public class CameraZoomAngle : ScriptableObject {
        /// <summary>
        /// Is this the default resolution we should start out with?
        /// </summary>
        [Tooltip("Is this the default resolution we should start out with?")]
        public bool Default = false;

        /// <summary>
        /// How many times larger a pixel should appear on the screen
        /// </summary>
        [Header("Camera")]
        [Tooltip("How many times larger a pixel should appear on the screen")]
        public bool UseDistanceApproximation = true;
        /// <summary>
        /// Used only when UseDistanceApproximation is true. In that case Distance is ignored and
        /// CameraZoomCurve derives a distance from this value and Fov.
        /// </summary>
        public float ApproximateResolution = 2.0f;

        public float Distance = 64.0f;

        /// <summary>
        /// The angle of the camera
        /// </summary>
        [Tooltip("The angle of the camera")]
        public float Angle = 45.0f;

        /// <summary>
        /// How much to offset the camera away from its origin point. Useful when working with lens shift
        /// </summary>
        [Tooltip("How much to offset the camera away from its origin point. Useful when working with lens shift")]
        public Vector3 Offset = Vector3.zero;

        /// <summary>
        /// Field of view angle of the camera
        /// </summary>
        [Tooltip("Field of view angle of the camera")]
        [Header("Lens")]
        public float Fov = 25.0f;

        /// <summary>
        /// The distance of the near clipping plane
        /// </summary>
        [Tooltip("The distance of the near clipping plane")]
        public float NearDistance = 5.0f;

        /// <summary>
        /// The distance of the far clipping plane
        /// </summary>
        [Tooltip("The distance of the far clipping plane")]
        public float FarDistance = 256.0f;

        /// <summary>
        /// How much to shift the lens and effectively move the vanishing point away from the center of the screen.
        /// Note! This requires the camera to be set as physical
        /// </summary>
        [Tooltip("How much to shift the lens and effectively move the vanishing point away from the center of the screen. Note! This requires the camera to be set as physical")]
        public Vector2 LensShift = Vector2.zero;

        [Header("Depth of Field")]
        public float FocusDistance = 0f;
        public float FocalLength = 0f;
        public float Aperture = 0f;

        [Header("Fog")]
        public bool EnableFog = false;
        public Vector2 FogDistance = Vector2.zero;

        [Header("Sky")]
        public bool EnableSky = false;
        public Vector3 SkyOffset = Vector3.zero;

        public Settings CurvedWorldSettings;

        /// <summary>
        /// These are written by CameraZoomCurve.Recalculate and not saved with the asset.
        /// </summary>
        [NonSerialized]
        public float CalculatedDistance;
        [NonSerialized]
        public float NormalizedTime;
        [NonSerialized]
        public float CalculatedZoomValue;
    }
}
