using System;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>The sky of a scene and its settings (the offset the camera zoom moves it by).</summary>
    public class SkyInstaller : MonoBehaviour
    {
        [Serializable]
        public class Settings
        {
            public float3 offset;
        }

        public Settings settings = new Settings();
    }
}
