/*
 * A town's recruitment pool that stores troop counts in OverridableData.Troops, with one entry per
 * faction, unit and upgrade key. Stored counts are reported as available only while the town is
 * Claimed and some child building's recruitment pool can supply that troop; otherwise reads give
 * zero or nothing while the stored counts stay untouched. AllIncomes adds up the troop income of
 * child income generators and scales it by the owning team's production multiple. Adding creates
 * missing entries, while removing changes only entries that already exist.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{

    public abstract class CommonTownRecruitmentPoolComponent
    : CommonBaseRecruitmentPoolComponent<TownRecruitmentPoolComponentOverridableData, BaseRecruitmentPoolComponentStaticData, ITownRecruitmentPoolComponent>,
    ITownRecruitmentPoolComponent
    {
        /// <summary>
        /// Used by AllIncomes to find the owning team and its player settings.
        /// </summary>
        [Inject] private ICommonAdventureFacade _adventureFacade;

        public TroopReference[] AllEntries
        {
            get
            {
                // Stored sizes pass through unchanged, including zero. The filter drops only
                // entries that no child building can currently supply.
                List<TroopReference> availableTroops = new();
                foreach (var troopRef in OverridableData.Troops)
                {
                    if (AnyBuildingSuppliesForPurchase(troopRef.FactionIndex, troopRef.UnitIndex, troopRef.UpgradeType))
                    {
                        availableTroops.Add(troopRef);
                    }
                }
                return availableTroops.ToArray();
            }
        }

        public TroopReference[] AllIncomes
        {
            get
            {
                // An unclaimed town reports no income at all, even if its buildings generate
                // troops.
                if (!ClaimableStatusAllowsTroopPurchase)
                {
                    return Array.Empty<TroopReference>();
                }

                var teamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
                var owningTeam = _adventureFacade.Teams.Get(teamId);


                // Keying on faction, unit and upgrade, with size left out, merges income from
                // several buildings into one total per troop.
                Dictionary<(int, int, TroopUpgradeType), int> totalIncome = new();
                foreach (var childEntity in AdventureFacade.MapEntities.GetChildEntities(Entity.Id))
                {
                    if (childEntity.TryGetComponent(out IIncomeGeneratorComponent incomeGeneratorComponent))
                    {
                        foreach (var trooppIncome in incomeGeneratorComponent.GetCurrentIncome().Troops)
                        {
                            totalIncome[(trooppIncome.Reference.FactionIndex, trooppIncome.Reference.UnitIndex, trooppIncome.Reference.UpgradeType)]
                                = totalIncome.ContainsKey((trooppIncome.Reference.FactionIndex, trooppIncome.Reference.UnitIndex, trooppIncome.Reference.UpgradeType)) ?
                                    totalIncome[(trooppIncome.Reference.FactionIndex, trooppIncome.Reference.UnitIndex, trooppIncome.Reference.UpgradeType)] + trooppIncome.Reference.Size :
                                    trooppIncome.Reference.Size;
                        }
                    }
                }


                return totalIncome.Select(e =>
                {

                    // Rounding is done once on the summed total, not per building. For example, a
                    // total of 5 with a multiple of 1.5 gives 7.5, which rounds to 8, and 2.5
                    // becomes 3 rather than the 2 that banker's rounding would give.
                    var rounded = (int)Math.Round(e.Value * owningTeam.PlayerSettings.TroopProductionMultiple, MidpointRounding.AwayFromZero);
                    return new TroopReference(e.Key.Item1, e.Key.Item2, rounded, e.Key.Item3);
                }).ToArray();
            }
        }

        /// <summary>
        /// Requires the entity to carry an IClaimableComponent; only the Claimed state allows
        /// purchase.
        /// </summary>
        private bool ClaimableStatusAllowsTroopPurchase => Entity.GetComponent<IClaimableComponent>().Status == MapEntityClaimState.Claimed;

        /// <summary>
        /// The claim check comes first. After that, a single child building able to supply the
        /// troop is enough.
        /// </summary>
        private bool AnyBuildingSuppliesForPurchase(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            if (!ClaimableStatusAllowsTroopPurchase)
            {
                return false;
            }

            foreach (var childEntity in AdventureFacade.MapEntities.GetChildEntities(Entity.Id))
            {
                if (childEntity.TryGetComponent(out IBuildingRecruitmentPoolComponent bpc) && bpc.CanSupplyTroopForPurchase(factionIndex, unitIndex, upgradeType))
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Reads the raw stored count of the first matching entry with no supply gating, and
        /// returns 0 when no entry exists.
        /// </summary>
        private int GetTroopsInPool(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            for (int i = 0; i < OverridableData.Troops.Count; i++)
            {
                if (OverridableData.Troops[i].FactionIndex == factionIndex && OverridableData.Troops[i].UnitIndex == unitIndex && OverridableData.Troops[i].UpgradeType == upgradeType)
                {
                    return OverridableData.Troops[i].Size;
                }
            }
            return 0;
        }

        public int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            if (!AnyBuildingSuppliesForPurchase(factionIndex, unitIndex, upgradeType))
            {
                return 0;
            }
            return GetTroopsInPool(factionIndex, unitIndex, upgradeType);
        }

        /// <summary>
        /// Checks from the highest upgrade down and falls back to Vanilla even when no building
        /// supplies the unit.
        /// </summary>
        public TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex)
        {
            if (AnyBuildingSuppliesForPurchase(factionIndex, unitIndex, TroopUpgradeType.SuperUpgraded))
            {
                return TroopUpgradeType.SuperUpgraded;
            }
            else if (AnyBuildingSuppliesForPurchase(factionIndex, unitIndex, TroopUpgradeType.Upgraded))
            {
                return TroopUpgradeType.Upgraded;
            }
            return TroopUpgradeType.Vanilla;
        }

        public bool GetIsProducing(TroopReference reference)
        {
            return AnyBuildingSuppliesForPurchase(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType);
        }
        /// <summary>
        /// Builds on the raw stored count, not the gated one, so stock held while no building
        /// supplies the troop is kept and added to.
        /// </summary>
        public void AddAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            SetAvailableTroops(factionIndex, unitIndex, upgradeType, GetTroopsInPool(factionIndex, unitIndex, upgradeType) + amount);
        }

        private void SetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            for (int i = 0; i < OverridableData.Troops.Count; i++)
            {
                if (OverridableData.Troops[i].FactionIndex == factionIndex && OverridableData.Troops[i].UnitIndex == unitIndex && OverridableData.Troops[i].UpgradeType == upgradeType)
                {
                    // The entry is copied out, changed and written back. That write-back is what
                    // updates the list when TroopReference is a value type.
                    var troopRefStruct = OverridableData.Troops[i];
                    troopRefStruct.Size = amount;
                    OverridableData.Troops[i] = troopRefStruct;
                    return;
                }
            }
            // A key not yet stored gets a new entry with the given size.
            OverridableData.Troops.Add(new TroopReference(factionIndex, unitIndex, amount, upgradeType));
        }

        /// <summary>
        /// Does nothing when no entry matches. Size is not clamped, so removing more than is held
        /// leaves a negative count.
        /// </summary>
        public void RemoveAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            for (int i = 0; i < OverridableData.Troops.Count; i++)
            {
                if (OverridableData.Troops[i].FactionIndex == factionIndex && OverridableData.Troops[i].UnitIndex == unitIndex && OverridableData.Troops[i].UpgradeType == upgradeType)
                {
                    var troopRef = OverridableData.Troops[i];

                    troopRef.Size -= amount;

                    OverridableData.Troops[i] = troopRef;
                    return;
                }
            }
        }

        public float UnitCostMultiplier => 1;

        public IMapEntity MapEntity => Entity;

        public bool IsNeutral => false;

    }
}
