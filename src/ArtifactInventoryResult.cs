/*
 * Describes the outcome of an artifact inventory operation as a response value plus an array of
 * per-artifact changes. Each change says which artifact ends up in which slot and position,
 * optionally for another commander and optionally as a fresh pickup. Both types are plain
 * serializable structs, so copying a result copies its fields, but the copy shares the same
 * changes array by reference.
 */
using System;
using System.Text;
using SongsOfConquest.Common;

namespace SongsOfConquest
{
    [Serializable]
    public struct ArtifactInventoryResult
    {
        [Serializable]
        public struct Entry
        {
            public int artifactId;
            public InventorySlot slot;
            public int positionIndex;
            /// <summary>
            /// Set to -1 by the shorter constructor; only the longer constructor lets the caller
            /// name a commander.
            /// </summary>
            public int newOwnerCommanderId;
            public bool isNewPickup;
            
            public Entry(int artifactId, InventorySlot slot, int positionIndex, bool isNewPickup = false)
            {
                this.artifactId = artifactId;
                this.slot = slot;
                this.positionIndex = positionIndex;
                this.newOwnerCommanderId = -1;
                this.isNewPickup = isNewPickup;
            }
            
            public Entry(int artifactId, InventorySlot slot, int positionIndex, int newOwnerCommanderId, bool isNewPickup = false)
            {
                this.artifactId = artifactId;
                this.slot = slot;
                this.positionIndex = positionIndex;
                this.newOwnerCommanderId = newOwnerCommanderId;
                this.isNewPickup = isNewPickup;
            }
            
            public override string ToString()
            {
                return $"({artifactId}) -> slot) at {positionIndex}";
            }
        }
        
        public ArtifactInventoryResponse response;
        public Entry[] changes;

        /// <summary>
        /// Uses a shared empty array rather than null, so ToString and callers can iterate changes
        /// without a null check.
        /// </summary>
        public ArtifactInventoryResult(ArtifactInventoryResponse response)
        {
            this.response = response;
            this.changes = Array.Empty<Entry>();
        }
        
        /// <summary>
        /// Because of params, calling this with only a response still yields an empty array, while
        /// passing an array stores that same array rather than a copy.
        /// </summary>
        public ArtifactInventoryResult(ArtifactInventoryResponse response, params Entry[] changes)
        {
            this.response = response;
            this.changes = changes;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine($"ArtifactInventoryResult ({response})");
            foreach (Entry change in changes)
            {
                builder.AppendLine(change.ToString());
            }

            return builder.ToString();
        }
    }
}
