namespace SongsOfConquest.Common.Ai.Adventure.Considerations
{
    /// <summary>
    /// Sort keys for listing options in the AI debugger; options are ordered by rising value, and
    /// Extreme places an option after all others.
    /// </summary>
    public enum AiSortingFactors
    {
        Extreme = 1000,
    }
}
