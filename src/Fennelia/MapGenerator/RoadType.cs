namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Road surface of a tile; the value is what the map's road layer stores.
    /// </summary>
    public enum RoadType : byte
    {
        None = 0,
        Cobblestone = 2
    }
}
