namespace SongsOfConquest.Common
{
    /// <summary>
    /// Faction indices a troop reference can be built from when no faction is chosen yet.
    /// </summary>
    public static class TroopType
    {
        /// <summary>
        /// The default: the neutral faction's index (0).
        /// </summary>
        public const int Standard = (int)FactionTypes.Neutral;
    }
}
