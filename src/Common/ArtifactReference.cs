/*
 * Serializable record of an artifact's type, its inventory slot and its position index.
 */
using System;

namespace SongsOfConquest.Common
{
    [Serializable]
    public struct ArtifactReference
    {
        public ArtifactTypes type;
        public InventorySlot equippedInSlot;
        public int positionIndex;
    }
}
