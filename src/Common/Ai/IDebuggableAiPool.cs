namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// The AI pool as the debug tools see it; the pool of the current container is resolved
    /// through this interface.
    /// </summary>
    public interface IDebuggableAiPool
    {
    }
}
