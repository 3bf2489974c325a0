using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A map entity that stores troops by id, with a count of unlocked slots out of a maximum.
    /// </summary>
    public interface ITroopStorageComponent : IMapEntityComponent
    {
        /// <summary>
        /// Gets the number of troop slots currently unlocked.
        /// </summary>
        int UnlockedSlots { get; }
        
        /// <summary>
        /// Gets the maximum number of troop slots available at any time.
        /// </summary>
        int MaxSlots { get; }
        
        /// <summary>
        /// Gets the troop ids stored.
        /// </summary>
        int[] StoredTroopIds { get; }
        
        /// <summary>
        /// Adds the specified troop id.
        /// </summary>
        void AddStoredTroop(int troopId);
        
        /// <summary>
        /// Removes the specified troop id.
        /// </summary>
        void RemoveStoredTroop(int troopId);

        /// <summary>
        /// Returns true if any stored troops are stored here.
        /// </summary>
        bool HasStoredTroops { get; }
        
        /// <summary>
        /// Raised with the troop id after a troop is added.
        /// </summary>
        Action<int> OnTroopAdded { get; set; }
        
        /// <summary>
        /// Raised with the troop id after a troop is removed.
        /// </summary>
        Action<int> OnTroopRemoved { get; set; }
    }
}
