using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Helpers that walk parent links between map entities to find ownership and relations.
    /// </summary>
    public static class MapEntityProviderExtensions
    {
        /// <summary>
        /// Finds the claimable parent and returns the 'ClaimedTeamId'.
        /// </summary>
        /// <param name="provider"> Instance providing the entities </param>
        /// <param name="id"> The entity identifier to check owner </param>
        /// <returns> If found the owning team id, -1 otherwise </returns>
        public static int GetOwnerOf(this IMapEntityProvider provider, int id)
            => provider.GetClaimableComponentOf(id)?.ClaimedTeamId ?? -1;
        
        /// <summary>
        /// Finds the entity id of the parent item.
        /// </summary>
        /// <param name="provider"> Instance providing the entities </param>
        /// <param name="id"> The entity id to check </param>
        /// <returns>Returns null if id not set, otherwise IMapEntity of the parent</returns>
        public static IMapEntity GetParentOf(this IMapEntityProvider provider, int id)
        {
            var child = provider.Get(id);
            // An entity without a child component has no parent.
            if (!child.TryGetComponent<IIsChildComponent>(out var childComponent))
                return null;

            return provider.Get(childComponent.ParentEntityId);
        }
        
        /// <summary>
        /// Iterates upwards to find the nearest parent which is claimable.
        /// </summary>
        /// <param name="provider"> Instance providing the entities </param>
        /// <param name="id"> The base entity id to start iterating </param>
        /// <returns> If found, the entities claimable component, null otherwise </returns>
        private static IClaimableComponent GetClaimableComponentOf(this IMapEntityProvider provider, int id)
        {
            // Climbs the parent chain until an entity with a claimable component is found. A cycle
            // in the parent links would recurse without end.
            if (provider.Get(id).TryGetComponent<IClaimableComponent>(out var claimableComponent))
                return claimableComponent;

            var parent = GetParentOf(provider, id);
            if (parent == null)
                return null;

            return GetClaimableComponentOf(provider, parent.Id);
        }
        
        /// <summary>
        /// Scans every entity, so the cost grows with the map, not with the number of children.
        /// Disabled entities are included.
        /// </summary>
        public static IMapEntity[] GetChildrenOf(this IMapEntityProvider provider, int id)
        {
            return provider.GetAll()
                .Where(x =>
                {
                    var child = x.GetComponent<IIsChildComponent>();
                    return child != null && child.ParentEntityId == id; })
                .ToArray();
        }
        
        /// <summary>
        /// Disabled entities are skipped, unlike GetChildrenOf.
        /// </summary>
        public static IMapEntity[] GetAllOfBlueprint(this IMapEntityProvider provider, ushort blueprintId)
        {
            return provider.GetAll()
                .Where(x => x.IsEnabled && x.BlueprintId == blueprintId)
                .ToArray();
        }
        
        public static IMapEntity[] GetAllOwnedOfBlueprint(this IMapEntityProvider provider, int teamId, ushort blueprintId)
        {
            // Ownership is worked out through the claimable parent, so a building inside a town
            // counts as owned by the town's team.
            return provider.GetAllOfBlueprint(blueprintId)
                .Where(x => provider.GetOwnerOf(x.Id) == teamId)
                .ToArray();
        }
    }
}
