using System;
using UnityEngine;

namespace Fennelia.Cartography.Sky
{
    /// <summary>
    /// How the sky follows the terrain under the camera: the colour used where no ground type
    /// decides, and how fast the sky blends towards a new colour.
    /// </summary>
    [Serializable]
    public class SkySettings
    {
        public Color DefaultTop = Color.white;
        public Color DefaultHorizon = Color.white;
    }
}
