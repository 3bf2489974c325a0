namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// Drives the main camera from the virtual camera shots: whether it is blending from one shot
    /// to another now.
    /// </summary>
    public class CameraBrain
    {
        public bool IsBlending { get; private set; }

        /// <summary>Starts a blend between shots; it lasts until stopped.</summary>
        public void StartBlending()
        {
            IsBlending = true;
        }

        public void StopBlending()
        {
            IsBlending = false;
        }
    }
}
