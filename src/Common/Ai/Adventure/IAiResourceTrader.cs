using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// Trades a team's spare resources for the ones a purchase is missing.
    /// </summary>
    public interface IAiResourceTrader
    {
        /// <summary>
        /// True when the missing part of the cost could be bought with resources not reserved for
        /// a higher priority; with dryRun nothing is traded.
        /// </summary>
        bool TryPurchaseMissingResources(ITeamState team, Cost cost, uint priority, bool dryRun);
    }
}
