namespace SongsOfConquest.Common.Map
{
    /// <summary>
    /// Blueprint ids of the map entities that the server spawns at run time rather than reading
    /// them from a map.
    /// </summary>
    public static class MapEntityPrefab
    {
        public const ushort ArtifactPickupPrefab = (ushort)AdventureMapEntities.ArtifactPickup;
        public const ushort ArtifactCollectionPrefab = (ushort)AdventureMapEntities.ArtifactCollection;
    }
}
