namespace SongsOfConquest.Server.ServerSystem
{
    /// <summary>
    /// Sort orders for reactive systems. Systems run in ascending sort order, so a low priority
    /// system reacts after the normal and high priority ones.
    /// </summary>
    public enum SystemPriority
    {
        Low = 100,
    }
}
