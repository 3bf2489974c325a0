using System;
using Fennelia.Cartography;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Decides who the location's blocking points apply to.
    /// </summary>
    public enum LocationComponentStatus
    {
        BlocksAll,
        BlocksNone,
        /// <summary>
        /// Blocking depends on the relation between teams, which is why the ForTeam variants exist.
        /// </summary>
        BlocksNotPartners,
        Visible = BlocksAll,
        Hidden = BlocksNone,
        None = BlocksAll,
    }

    /// <summary>
    /// Describes the tiles an entity occupies and which of them block movement.
    /// </summary>
    public interface ILocationComponent : IMapEntityComponent, IDisposable
    {
        /// <summary>
        /// Size of the storage grid.
        /// This can be equal or larger than the shape given by <see cref="LocalBlockingPoints" />, which makes it better suited for supporting stamp layers.
        /// </summary>
        Vector2Int Size { get; }
        
        /// <summary>
        /// Returns the local points where the building or entity would block movement.
        /// </summary>
        Vector2Int[] LocalBlockingPoints { get; }
        
        /// <summary>
        /// The local blocking points after they are resolved against the entity's placement.
        /// </summary>
        Vector2Int[] CalculatedBlockingPoints { get; }

        /// <summary>
        /// Returns false when no center point can be derived, so check the result before using the
        /// out value.
        /// </summary>
        bool TryCalculateCenterPoint(out Vector2Int centerPoint);

        /// <summary>
        /// Variant of <see cref="LocalBlockingPoints"/> aware of blocking rules between two teams.
        /// </summary>
        Vector2Int[] LocalBlockingPointsForTeam(int teamId);
        
        /// <summary>
        /// The team-aware version of CalculatedBlockingPoints.
        /// </summary>
        Vector2Int[] CalculatedBlockingPointsForTeam(int teamId);

        bool IsBlockedFor(int teamId);

        /// <summary>
        /// Kept apart from IsBlockedFor because blocking can differ during a battle.
        /// </summary>
        bool IsBlockedForInBattle(int teamId);

        void SetStatus(LocationComponentStatus newStatus);
        
        LocationComponentStatus GetStatus();

        void SetShape(ComponentShape.Type type);

        /// <summary>
        /// Returns worldspace position one tile from the entrance towards the center of the entitys world blockage. This position is within grid bounds.
        /// </summary>
        Vector2Int CalculateWorldEntrance();

        /// <summary>
        /// Lets another object take part in the IsBlockedFor decision; ClearProvider detaches it.
        /// </summary>
        void SetProvider(ILocationComponentProvider provider);
        
        void ClearProvider();
    }

    public interface ILocationComponentProvider
    {
        bool IsBlockedFor(int teamId);
    }
}
