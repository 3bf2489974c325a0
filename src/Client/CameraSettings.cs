/*
 * Editor-creatable asset holding the gamepad camera pan tuning values and a Joy-Con speed
 * multiplier; TweakGamepadCamera changes UsePanAcceleration and JoyConSpeedModifier at runtime.
 */
using UnityEngine;

namespace SongsOfConquest.Client
{
    [CreateAssetMenu(fileName = "CameraSettings", menuName = "Commanders/Settings/Camera Settings")]
    public class CameraSettings : ScriptableObject
    {
        [Header("Gamepad pan acceleration")]
        public bool UsePanAcceleration;
        public AnimationCurve  PanAccelerationCurve;
        public float MinSpeed = 7;
        public float MaxSpeed = 7;
        public float PanAccelerationTime = 1.5f;
        public float PanStartSpeedScale = 0.5f;

        [Header("Switch")]
        public float JoyConSpeedModifier = 1.0f;
    }
}
