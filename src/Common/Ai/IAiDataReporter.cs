namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Records the AI's decisions for later analysis; bound only when data dumping is enabled.
    /// </summary>
    public interface IAiDataReporter
    {
    }
}
