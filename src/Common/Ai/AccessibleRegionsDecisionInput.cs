/*
 * Works out, for a room id, every region the AI can reach. That is the room's own regions plus the
 * regions of each other room that LinkedRoomsDecisionInput reports as reachable from it. The link
 * check is itself a cached decision input, asked once per room pair.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class AccessibleRegionsDecisionInput : AbstractDecisionInputCache<int, AccessibleRegionsDecisionInput.Data>
    {
        public class Data
        {
            public IEnumerable<IRegion<AdventureRegionData>> Regions { get; private set; }

            public Data(IEnumerable<IRegion<AdventureRegionData>> regions)
            {
                Regions = regions;
            }
        }

        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        [Inject] LinkedRoomsDecisionInput _linkedRooms;

        public AccessibleRegionsDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create(int roomId)
        {
            var regions = new List<IRegion<AdventureRegionData>>((_regionManager.Data.GetFromRoomId(roomId)));

            foreach (var room in _regionManager.Data.GetAllRooms())
            {
                // The start room's regions are already in the list, and skipping it keeps them
                // from being added twice.
                if (room.Id == roomId)
                {
                    continue;
                }

                // Example: with rooms 1, 2 and 3 and a teleport only from 1 to 3, Create(1)
                // returns the regions of rooms 1 and 3.
                var linkedRooms = _linkedRooms.Get((roomId, room.Id));

                if (linkedRooms.AreLinked)
                {
                    regions.AddRange(_regionManager.Data.GetFromRoomId(room.Id));
                }
            }

            return new Data(regions);

        }
    }
}
