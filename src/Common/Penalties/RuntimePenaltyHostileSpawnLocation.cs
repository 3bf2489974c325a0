#nullable enable

namespace SongsOfConquest.Common.Penalties
{
    /// <summary>
    /// Where hostiles created by a penalty appear.
    /// </summary>
    public enum RuntimePenaltyHostileSpawnLocation
    {
        AroundWielders = 0,

        /// <summary>
        /// Somewhere between the penalised team and its target.
        /// </summary>
        RandomBetweenVictimAndTarget = 1,
    }
}
