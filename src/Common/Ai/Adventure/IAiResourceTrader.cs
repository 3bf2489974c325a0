namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// Trades a team's spare resources for the ones a purchase is missing.
    /// </summary>
    public interface IAiResourceTrader
    {
    }
}
