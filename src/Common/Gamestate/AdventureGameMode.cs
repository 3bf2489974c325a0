namespace SongsOfConquest.Common.Gamestate
{
    /// <summary>
    /// Values are spaced like flags, but the enum has no Flags attribute; keep the numbers.
    /// </summary>
    public enum AdventureGameMode
    {
        Skirmish = 0,
        Online = 1,
        Campaign = 2,
        SkirmishHotseat = 4,
        Battlegrounds = 16,
        Menu = 32,

        /// <summary>
        /// A battlegrounds session started for debugging.
        /// </summary>
        Debug = 64,
        Battleground = Battlegrounds,
    }
}
