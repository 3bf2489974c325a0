using System;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Troops for sale. Each stock entry is keyed by faction, unit and upgrade type.
    /// </summary>
    public interface IRecruitmentPoolComponent : IMapEntityComponent, IDisposable
    {
        /// <summary>
        /// A collection of all troops available to buy in this pool.
        /// </summary>
        TroopReference[] AllEntries { get; }

        /// <summary>
        /// How many units of this unit type and upgrade type are available to be purchased here this round.
        /// </summary>

        int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);

        /// <summary>
        /// Retrieves the correct upgrade type for this troop depending on whether or not an upgrade exists this commander has researched.
        /// </summary>
        TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex);

        /// <summary>
        /// Whether the pool is producing the troop the reference points to.
        /// </summary>
        bool GetIsProducing(TroopReference reference);

        /// <summary>
        /// Adding and removing use the same faction, unit and upgrade key as GetAvailableTroops.
        /// </summary>
        void AddAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount);

        void RemoveAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount);

        /// <summary>
        /// The factor applied to unit prices in this pool.
        /// </summary>
        float UnitCostMultiplier { get; }

        IMapEntity MapEntity { get; }
            
        bool IsNeutral { get; }
    }
}
