namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Strength class of the guards placed on a connection, portal or region; None leaves the
    /// choice to the generator's defaults.
    /// </summary>
    public enum GuardTier
    {
        None = 0,
        Easy = 1,
        Medium = 2,
        Hard = 3,
        VeryHard = 4
    }
}
