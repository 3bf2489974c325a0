namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// The world bending away from the camera, shared by every renderer: whether it is on and
    /// where it starts, ends and how strongly it bends.
    /// </summary>
    public static class CurvedWorld
    {
        public class Settings
        {
            public bool enable;
            public float start;
            public float stop;
            public float curve;
        }

        public static bool Enabled { get; set; }
        public static float Start { get; private set; }
        public static float Stop { get; private set; }
        public static float Curve { get; private set; }

        public static void Update(Settings settings)
        {
            Enabled = settings.enable;
            Start = settings.start;
            Stop = settings.stop;
            Curve = settings.curve;
        }
    }
}
