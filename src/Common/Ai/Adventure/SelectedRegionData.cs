/*
 * Holds one region choice for a commander: why it was picked, how and how urgently to move, the
 * target region, and optional high-value and transit positions. The properties are get-only, so
 * values set in the constructor never change afterwards.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class SelectedRegionData
    {
        public ICommanderState Commander { get; }
        public SelectReason Reason { get; }
        public AiMovementMode MovementMode { get; }
        public AiUrgency Urgency { get; }
        public IRegion<AdventureRegionData> Region { get; }
        public Vector2Int? HighValuePosition { get; }
        public Vector2Int? TransitPosition { get; }
        public IMapEntity TransitEntity { get; }
        /// <summary>
        /// Supplied by whoever creates the object; this class only carries the flag and does not
        /// compute it.
        /// </summary>
        public bool IsDirty { get; }

        public SelectedRegionData(
            ICommanderState commander,
            SelectReason reason,
            AiMovementMode movementMode,
            AiUrgency urgency,
            IRegion<AdventureRegionData> region,
            Vector2Int? highValuePosition,
            Vector2Int? transitPosition,
            bool isDirty)
        {
            Commander = commander;
            Reason = reason;
            MovementMode = movementMode;
            Urgency = urgency;
            Region = region;
            HighValuePosition = highValuePosition;
            TransitPosition = transitPosition;
            IsDirty = isDirty;
        }
    }
}
