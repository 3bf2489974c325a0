/*
 * Tracks troop ids stored in a map entity and reports slot counts based on the entity's level.
 * Storage counts as inactive while the claimable state has any Convert, Occupy or Raze flag; then
 * slots read 0 and stored troops are hidden, with a warning logged. Adding or removing a troop
 * changes the overridable data first and then fires the matching callback.
 */
#nullable enable
using Newtonsoft.Json;
using SongsOfConquest.Common.Entities;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Adventure;
using Fennelia.UtilityAI;
using System.Collections.Generic;
using System;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonTroopStorageComponent : AbstractAdventureMapEntityComponent<TroopStorageComponentOverridableData, EmptyMapEntityComponentStaticData, ITroopStorageComponent>, ITroopStorageComponent
    {
        [Inject]
        ILog _log = null!;

        /// <summary>
        /// Entities without a claimable component are always active; otherwise any one of the three
        /// claim flags makes storage inactive.
        /// </summary>
        bool IsInAnActiveState
        {
            get
            {
                var isNonActive = false;
                if (Entity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
                {
                    isNonActive = claimableComponent.Status.HasFlag(MapEntityClaimState.Convert)
                        || claimableComponent.Status.HasFlag(MapEntityClaimState.Occupy)
                        || claimableComponent.Status.HasFlag(MapEntityClaimState.Raze);
                }

                return !isNonActive;
            }
        }

        public int UnlockedSlots
        {
            get
            {
                if (!IsInAnActiveState)
                {
                    return 0;
                }

                // Slots unlocked equal the entity's current level, so a level-2 active building
                // has 2 slots.
                return GetCurrentLevel();
            }
        }

        public int MaxSlots
        {
            get
            {
                // Does not depend on the active state; falls back to 1 when the entity has no
                // level component.
                return GetMaxLevel();
            }
        }

        public int[] StoredTroopIds
        {
            get
            {
                // Copies the stored ids into a new array, so callers cannot change the stored list
                // through it.
                var storedTroops = OverridableData.StoredTroops.ToArray();

                if (!IsInAnActiveState && storedTroops.Length > 0)
                {
                    _log.Warning($"(StoredTroopIds) {(AdventureMapEntities)Entity.BlueprintId} with id {Entity.Id} has stored troops even though its currently being razed, occupied or converted. This should not happen!");
                }

                // An inactive entity reports no troops even when ids are stored; the stored data
                // stays as it is.
                if (!IsInAnActiveState)
                {
                    return Array.Empty<int>();
                }

                return storedTroops;
            }
        }

        public Action<int> OnTroopAdded { get; set; } = null!;
        public Action<int> OnTroopRemoved { get; set; } = null!;

        public override void Initialize()
        {
            var attackableComponent = Entity.GetComponent<IAttackableComponent>();
            if (attackableComponent == null)
            {
                // Throws during initialization, before base initialization, if the entity has no
                // attackable component.
                throw new NotImplementedException("When using the TroopStorageComponent, the IAttackableComponent must be present.");
            }
            
            base.Initialize();
        }

        int GetMaxLevel()
        {
            if (!Entity.TryGetComponent<ILevelComponent>(out var levelComponent))
            {
                return 1;
            }

            return levelComponent.MaxLevel;
        }

        public void AddStoredTroop(int troopId)
        {
            // The id is added to the data before OnTroopAdded fires, so listeners see the updated
            // list.
            OverridableData.StoredTroops.Add(troopId);
            OnTroopAdded.SafeInvoke(troopId);
        }

        public void RemoveStoredTroop(int troopId)
        {
            // The id is removed before OnTroopRemoved fires, which happens whether or not the
            // removal matched an id.
            OverridableData.StoredTroops.Remove(troopId);
            OnTroopRemoved.SafeInvoke(troopId);
        }

        public bool HasStoredTroops
        {
            get
            {
                bool hasStoredTroops = OverridableData.StoredTroops.Any();

                if (hasStoredTroops && !IsInAnActiveState)
                {
                    _log.Warning($"(HasStoredTroops) {(AdventureMapEntities)Entity.BlueprintId} with id {Entity.Id} has stored troops even though its currently being razed, occupied or converted. This should not happen!");
                }

                // Storage counts as holding troops only if ids exist and the storage is active.
                return hasStoredTroops && IsInAnActiveState;
            }
        }
    }
}
