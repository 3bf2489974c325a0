// Stand-in for the camera-rig library's LensSettings (Cinemachine): the lens values a virtual camera hands to the real camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;
        public Vector2 LensShift;
    }
}
