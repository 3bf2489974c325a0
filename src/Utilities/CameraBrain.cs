namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// Drives the main camera from the virtual camera shots: whether it is blending from one shot
    /// to another now.
    /// </summary>
    public class CameraBrain
    {
        public bool IsBlending { get; private set; }

        public void StopBlending()
        {
            IsBlending = false;
        }
    }
}
