namespace Fennelia.Cartography.Sky
{
    /// <summary>
    /// The sky colours a ground type gives the scene above it.
    /// </summary>
    public interface ISkyColor
    {
    }
}
