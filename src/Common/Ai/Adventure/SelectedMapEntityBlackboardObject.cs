/*
 * Immutable blackboard entry that records a chosen map entity by id, the region it sits in and why
 * it was selected. Recruit is the only selection kind.
 */
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class SelectedMapEntityBlackboardObject : IBlackboardObject
    {
        public enum SelectType
        {
            Recruit
        }

        public int MapEntityId { get; }
        public IRegion<AdventureRegionData> Region { get; }
        public SelectType Type { get; }

        public SelectedMapEntityBlackboardObject(int mapEntityId, IRegion<AdventureRegionData> region, SelectType type)
        {
            MapEntityId = mapEntityId;
            Region = region;
            Type = type;
        }
    }
}
