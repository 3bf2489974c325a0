namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Prepares the AI's data for a new or loaded game when the container starts.
    /// </summary>
    public interface IAiSetup
    {
    }
}
