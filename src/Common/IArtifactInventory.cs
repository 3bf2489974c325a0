/*
 * Moves artifacts between owners and slots through Try calls that each return an
 * ArtifactInventoryResult, and lists free backpack positions for an owner.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common
{
    public interface IArtifactInventory
    {
        /// <summary>
        /// Pickup requires an explicit flag for auto-equipping stronger artifacts.
        /// </summary>
        ArtifactInventoryResult TryPickup(int ownerId, int artifactId, bool forceAutoequipStrongerArtifacts);
        ArtifactInventoryResult TryMove(int ownerId, int artifactId, InventorySlot targetSlot, int positionIndex);
        ArtifactInventoryResult TryGive(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex);
        List<int> GetFreeBackpackPositionIndexes(int ownerId);
    }
}
