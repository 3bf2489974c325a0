using System;

namespace Fennelia.Cartography.CurvedWorld
{
    /// <summary>
    /// How the world bends away from the camera: bending begins at start, is complete at stop, and
    /// curve sets how strongly it bends.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public float start;
        public float stop;
        public float curve;
    }
}
