namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a research; the number is the research definition id (the definitions come from data).
    /// </summary>
    public enum ResearchTypes
    {
    }
}
