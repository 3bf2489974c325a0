/*
 * Records pickups: artifacts by type, and resources by type together with the amount.
 */
namespace Analytics
{
    using SongsOfConquest;
    using SongsOfConquest.Common.Economy;

    public interface IItemCollectedEvents
    {
        void RegisterArtifactPickedUp(ArtifactTypes type);
        void RegisterResourcePickedUp(ResourceType resourceType, int amount);
    }
}
