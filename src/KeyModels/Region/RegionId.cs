namespace SongsOfConquest.KeyModels.Region
{
    /// <summary>
    /// Reserved region ids. Real regions are numbered from 1, so 0 marks a tile no region owns yet.
    /// </summary>
    public enum RegionId
    {
        Unassigned = 0
    }

    /// <summary>
    /// Reserved room ids. Rooms are numbered from 0, so -1 marks a region not yet put in a room.
    /// </summary>
    public enum RoomId
    {
        Unassigned = -1
    }

    /// <summary>
    /// Direction a region edge runs in, as packed into an edge hash: Vertical runs along +y,
    /// Horizontal along +x.
    /// </summary>
    public enum RegionOrientationType
    {
        Vertical = 0,
        Horizontal = 1
    }
}
