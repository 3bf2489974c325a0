namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a unit of the Arleon faction; the number is the unit index (the units come from data).
    /// </summary>
    public enum ArleonUnitTypes
    {
    }
}
