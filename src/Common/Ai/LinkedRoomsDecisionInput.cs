/*
 * Answers, for an ordered pair of room ids, whether the second room can be reached from the first
 * through teleports. The pair (a, b) and the pair (b, a) are separate keys with separate searches.
 * A room counts as linked to itself. Otherwise IsLinked runs a depth-first search over all
 * teleport entities, skipping any that also have a beacon component. The set of visited rooms is
 * shared across the recursion, so each room is expanded at most once and teleport loops come to an
 * end.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class LinkedRoomsDecisionInput : AbstractDecisionInputCache<(int, int), LinkedRoomsDecisionInput.Data>
    {
        public class Data
        {
            public bool AreLinked { get; }

            public Data(bool areLinked)
            {
                AreLinked = areLinked;
            }

        }

        [Inject] private SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
        [Inject] private IAiTerrain _aiTerrain;

        public LinkedRoomsDecisionInput(List<IInvalidationPolicy<(int, int)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create((int, int) key)
        {
            if (key.Item1 == key.Item2)
            {
                return new Data(true);
            }

            IEnumerable<IMapEntity> allTeleports = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<ITeleportComponent>();

            // The start room is marked visited up front, so a teleport leading back to it is not
            // searched again.
            return new Data(IsLinked(key.Item1, key.Item2, allTeleports, new HashSet<int>() { key.Item1 }, new HashSet<int>()));

        }

        private bool IsLinked(int roomId, int targetRoomId, IEnumerable<IMapEntity> teleports, HashSet<int> alreadyCheckedRegions, HashSet<int> alreadyCheckedTeleports)
        {
            foreach (IMapEntity teleport in teleports)
            {
                if (teleport.HasComponent<IBeaconComponent>())
                {
                    continue;
                }

                // A teleport is followed only when it stands in the room now being searched.
                alreadyCheckedTeleports.Add(teleport.Id);
                if (_aiTerrain.GetRegion(teleport.Position)?.Room.Id != roomId)
                {
                    continue;
                }

                if (teleport.GetComponent<ITeleportComponent>().TryGetTargetPosition(out var targetPosition))
                {
                    var current = _aiTerrain.GetRegion(targetPosition);
                    // HashSet.Add returns false for a room already visited, which skips both the
                    // target check and the recursion.
                    if (alreadyCheckedRegions.Add(current.Room.Id))
                    {
                        if (current.Room.Id == targetRoomId)
                        {
                            return true;
                        }

                        // Example: with teleports A to B and B to C and target C, starting from A
                        // finds B, which is new but not the target. The search then recurses into
                        // B, finds C there, and passes true back up the chain.
                        if (IsLinked(current.Room.Id, targetRoomId, teleports, alreadyCheckedRegions, alreadyCheckedTeleports))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
