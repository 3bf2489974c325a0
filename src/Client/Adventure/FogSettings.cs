/*
 * Serializable settings, set in the inspector, for the three fog materials, the main fog layer,
 * and the offset that FogManager applies only to its lightmap-camera draws.
 */
using System;
using Fennelia.Cartography.Internal.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    [Serializable]
    public class FogSettings
    {
        [Tooltip("The material use when rendering the full fog layer")]
        public Material FogMaterial;
        [Tooltip("The layer to render the fog into")]
        [SingleLayer]
        public int FogLayer;
        [Tooltip("The material use when rendering the full fog into the lightmap")]
        public Material FogLightmapMaterial;
        [Tooltip("The material use when rendering the partial fog layer")]
        public Material FogPartialMaterial;
        /// <summary>
        /// Defaults to zero, which draws the lightmap fog at the origin like the main fog.
        /// </summary>
        public Vector3 LightmapOffset = Vector3.zero;
    }
}
