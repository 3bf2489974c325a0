/*
 * An artifact's state: a fixed type, a settable owner, slot, position and market seller team, and
 * read-only assigned and equipped flags.
 */
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IArtifactState : IBacteriaOwner
    {
        int OwnerId { get; set; }
        InventorySlot EquippedInSlot { get; set; }
        int PositionIndex { get; set; }
        ArtifactTypes Type { get; }
        bool IsAssigned { get; }
        bool IsEquipped { get; }
        int MarketSellerTeamId { get; set; }
    }
}
