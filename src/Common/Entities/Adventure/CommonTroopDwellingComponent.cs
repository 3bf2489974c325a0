/*
 * Abstract troop dwelling logic that keeps a stock of recruitable troops per troop entry in the
 * overridable data. On first initialization each entry gets a maximum and a starting amount. At
 * each new round an intact dwelling grows its active entries, and recruiting reads, adds or
 * removes whole troops. Size multipliers come from the data's fields resolved against game config
 * values, then scaled by a map-setting multiplier. With a level component, only entries matching
 * the entity's level are active. Pillage state and friendliness decide whether an interaction
 * stops the commander and whether it costs anything.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Rewards;
using Fennelia.GameConfig;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonTroopDwellingComponent :
        CommonBaseRecruitmentPoolComponent<TroopDwellingComponentOverridableData, BaseRecruitmentPoolComponentStaticData, ITroopDwellingComponent>, ITroopDwellingComponent
    {
        // INJECT
        [Inject] private IGameConfig _config;
        [Inject] private IFactionLookup _factionLookup;

        // PROPERTIES
        public Action<bool> OnPillagedStateChanged { get; set; }

        // GETTERS
        private float GeneralMultiplier => 
            GameConfigExtensions.GetMultiplier(_config, "dwellings.multipliersForNeutralDwellings").GetValue(AdventureFacade.MapSettings.DwellingMultiplier);

        // PRIVATE METHODS
        private float GetSizeStartingMultiplier() => 
            OverridableData.SizeStartingMultiplier.GetValue(_config.GetValue("dwellings.sizeStartingMultiplier", 0.15f)) * GeneralMultiplier;
        /// <summary>
        /// This is growth per round as a fraction of MaxAmount. If it resolves to the 0.1 default
        /// with a general multiplier of 1, a MaxAmount of 20 grows by 2 each round.
        /// </summary>
        private float GetSizeIncreaseMultiplier() =>
            OverridableData.SizeIncreaseMultiplier.GetValue(_config.GetValue("dwellings.sizeIncreaseMultiplier", 0.1f)) * GeneralMultiplier;
        /// <summary>
        /// This multiplier scales a unit's MaxTroopSize into an entry's MaxAmount. The general
        /// multiplier applies to all three size multipliers but not to UnitCostMultiplier.
        /// </summary>
        private float GetSizeMaxMultiplier() => 
            OverridableData.SizeMaxMultiplier.GetValue(_config.GetValue("dwellings.sizeMaxMultiplier", 1f)) * GeneralMultiplier;
        public float UnitCostMultiplier => 
            OverridableData.CostMultiplier.GetValue(_config.GetValue("dwellings.costMultiplier", 1.5f));

        // PROPERTIES
        public bool HasResearchOverride => OverridableData.HasResearchOverride; 
        /// <summary>
        /// Setting this property also fires OnPillagedStateChanged with the stored value. Writing
        /// the data field directly would skip listeners.
        /// </summary>
        public bool IsPillaged 
        { 
            get => OverridableData.IsPillaged;
            set
            {
                OverridableData.IsPillaged = value;
                OnPillagedStateChanged.SafeInvoke(OverridableData.IsPillaged);
            }
        }

        // FUNCTIONS
        protected bool IsCommanderFriendly(int commanderId)
        {
            // A commander is friendly when its team faction index equals the owning faction id. A
            // neutral dwelling counts every commander as friendly.
            int factionId = AdventureFacade.MapEntities.GetOwningFactionId(Entity.Id);
            return AdventureFacade.Commanders.Get(commanderId).TeamFactionIndex == factionId || OverridableData.IsNeutral;
        }

        // LIFECYCLE
        public override void Initialize()
        {
            // The event subscription is added on every Initialize and removed in Dispose. Two
            // Initialize calls without a Dispose between them would grow stock twice per round.
            AdventureFacade.Commands.OnNewRound += HandleNewRound;

            // The flag lives in the overridable data, so starting amounts are set once per data
            // instance, not on every Initialize. Every entry is set up here, whatever its level.
            if (!OverridableData.HasBeenInitialized)
            {
                foreach (TroopDwellingComponent.TroopDwellingTroopSetting troopSetting in OverridableData.Troops)
                {
                    TrySetStartingValue(troopSetting);
                }

                OverridableData.HasBeenInitialized = true;
            }
        }

        public override void Dispose()
        {
            AdventureFacade.Commands.OnNewRound -= HandleNewRound;
        }

        // FASADE BRIDGE
        private TroopDwellingComponent.TroopDwellingTroopSetting[] GetTroopSettings()
        {
            // Without a level component every entry is active. Otherwise only entries whose Level
            // equals the current level are read, grown or recruited from.
            if (!Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                return OverridableData.Troops;
            }

            return OverridableData.Troops.Where(x => x.Level == levelComponent.Level).ToArray();
        }

        // PRIVATE METHODS
        private void TrySetStartingValue(TroopDwellingComponent.TroopDwellingTroopSetting troopSetting)
        {
            // The && binds tighter than the || checks. Random or None references, and
            // research-gated entries without an override, are marked as not producing, and their
            // amounts are left untouched.
            if (troopSetting.Reference.IsRandom || troopSetting.Reference.IsNone || troopSetting.RequiresResearch && !OverridableData.HasResearchOverride)
            {
                troopSetting.IsProducing = false;
            }
            else
            {
                // Example with a general multiplier of 1: MaxTroopSize 20 and a max multiplier of
                // 1 give MaxAmount 20. A starting multiplier of 0.15 gives ceil(3.0) = 3, and the
                // min keeps the start from exceeding MaxAmount.
                troopSetting.MaxAmount = _factionLookup.GetUnit(troopSetting.Reference).Stats.MaxTroopSize.GetValue() * GetSizeMaxMultiplier();
                troopSetting.CurrentAmount = math.min(math.ceil(troopSetting.MaxAmount * GetSizeStartingMultiplier()), troopSetting.MaxAmount);
                // An entry produces only when both the max and the growth multipliers are above
                // zero.
                troopSetting.IsProducing = GetSizeMaxMultiplier() > 0 && GetSizeIncreaseMultiplier() > 0;
            }
        }
        private void HandleNewRound(OnNewRoundPayload payload)
        {
            // Pillaged dwellings skip growth for the whole round.
            if (OverridableData.IsPillaged)
            {
                return;
            }
            
            TroopDwellingComponent.TroopDwellingTroopSetting[] troopSettings = GetTroopSettings();
            foreach (TroopDwellingComponent.TroopDwellingTroopSetting troopSetting in troopSettings)
            {
                TryIncreaseSizeOf(troopSetting);
            }
        }
        private void TryIncreaseSizeOf(TroopDwellingComponent.TroopDwellingTroopSetting troopSetting)
        {
            // A research-gated entry grows only when the research override is set.
            if (troopSetting.RequiresResearch && !OverridableData.HasResearchOverride)
            {
                return;
            }

            // Example: MaxAmount 20 with an increase multiplier of 0.1 adds 2 per round, capped at
            // 20. Fractional growth accumulates in CurrentAmount.
            float totalSizeIncrease = GetSizeIncreaseMultiplier() * troopSetting.MaxAmount;

            troopSetting.CurrentAmount = math.min(troopSetting.CurrentAmount + totalSizeIncrease, troopSetting.MaxAmount);
        }
        public int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            TroopDwellingComponent.TroopDwellingTroopSetting troopSetting =
                GetTroopSettings().FirstOrDefault(x =>
                    x.Reference.FactionIndex == factionIndex &&
                    x.Reference.UnitIndex == unitIndex &&
                    x.Reference.UpgradeType == upgradeType);

            // Returns 0 for a troop not stocked among the active entries. Fractional stock is
            // floored, so 2.7 counts as 2 available.
            return troopSetting == null ? 0 : (int) math.floor(troopSetting.CurrentAmount);
        }

        public TroopReference[] AllEntries
        {
            get
            {
                TroopReference[] troopReferences =
                    GetTroopSettings().Select(t => t.Reference)
                        .ToArray();
                for (int i = 0; i < troopReferences.Count(); i++)
                {
                    // Size on each returned reference is overwritten with the current whole
                    // available count of its matching entry.
                    troopReferences[i].Size = GetAvailableTroops(troopReferences[i].FactionIndex, troopReferences[i].UnitIndex, troopReferences[i].UpgradeType);
                }

                return troopReferences;
            }
        }

        /// <summary>
        /// When several upgrade types of the same unit are stocked, the highest enum value wins.
        /// When none are, the result is Vanilla.
        /// </summary>
        public TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex) =>
            GetTroopSettings()
                .Where(x => 
                    x.Reference.FactionIndex == factionIndex &&
                    x.Reference.UnitIndex == unitIndex)
                .Select(x => x.Reference.UpgradeType).DefaultIfEmpty(TroopUpgradeType.Vanilla).Max();

        /// <summary>
        /// True only when an active entry both equals the reference and is producing.
        /// </summary>
        public bool GetIsProducing(TroopReference reference) =>
            GetTroopSettings().Any(setting => setting.IsProducing && setting.Reference == reference);

        public void AddAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            // The addition works on the floored count, and SetAvailableTroops then restores the
            // fraction. For example, stock 2.7 plus 3 gives 5 + 0.7 = 5.7.
            SetAvailableTroops(factionIndex, unitIndex, upgradeType, GetAvailableTroops(factionIndex, unitIndex, upgradeType) + amount);
        }
        private void SetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            TroopDwellingComponent.TroopDwellingTroopSetting[] troopSettings = GetTroopSettings();
            for (int i = 0; i < troopSettings.Length; i++)
            {
                if (troopSettings[i].Reference.FactionIndex == factionIndex &&
                    troopSettings[i].Reference.UnitIndex == unitIndex &&
                    troopSettings[i].Reference.UpgradeType == upgradeType)
                {
                    // The fractional part is kept so that setting a whole count doesn't throw away
                    // partial growth.
                    float carryOver = troopSettings[i].CurrentAmount % 1;
                    troopSettings[i].CurrentAmount = amount + carryOver;
                    return;
                }
            }

            // Reached only when no active entry matches. The stock is left unchanged.
            Debug.LogWarning($"Attempting to set current amount for troop not in troop dwelling! Faction index: {factionIndex}, unit index: {unitIndex}");
        }
        public void RemoveAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            TroopDwellingComponent.TroopDwellingTroopSetting[] troopSettings = GetTroopSettings();
            for (int i = 0; i < troopSettings.Length; i++)
            {
                if (troopSettings[i].Reference.FactionIndex == factionIndex &&
                    troopSettings[i].Reference.UnitIndex == unitIndex &&
                    troopSettings[i].Reference.UpgradeType == upgradeType)
                {
                    // The subtraction is applied to the full amount, so the fraction is kept.
                    // Nothing happens when no active entry matches.
                    troopSettings[i].CurrentAmount -= amount;
                    return;
                }
            }
        }

        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            // A pillaged dwelling stops only friendly commanders. Others pass by with an
            // already-pillaged message.
            if (OverridableData.IsPillaged)
            {
                if (IsCommanderFriendly(interactorId))
                {
                    return new MapEntityValidationResult()
                    {
                        Result = MapEntityValidationResult.ResultType.InteractAndStop,
                        ComponentType = GetType(),
                        LocalizationKey = null
                    };
                }
                else
                {
                    return new MapEntityValidationResult()
                    {
                        Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                        ComponentType = GetType(),
                        LocalizationKey = "Adventure/PurchaseTroops/Neutral/AlreadyPillaged"
                    };
                }
            }
            
            // An intact dwelling stops every commander, friendly or not.
            return new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.InteractAndStop,
                ComponentType = GetType(),
                LocalizationKey = null
            };
        }
        public override float GetInteractionCost(int commanderId)
        {
            // The 0.5 cost applies only when CanPillageOrRepair holds. Otherwise the interaction
            // costs nothing.
            return CanPillageOrRepair(commanderId) ? 0.5f : 0f; 
        }
        
        protected bool CanPillageOrRepair(int commanderId)
        {
            bool isCommanderFriendly = IsCommanderFriendly(commanderId);
            // This is true for a friendly commander at a pillaged dwelling or an unfriendly one at
            // an intact dwelling. Because neutral dwellings count everyone as friendly, an intact
            // neutral dwelling never qualifies and costs 0.
            return OverridableData.IsPillaged && isCommanderFriendly || !OverridableData.IsPillaged && !isCommanderFriendly;
        }

        // PROPERTIES
        public IMapEntity MapEntity => Entity;
        public bool IsNeutral => OverridableData.IsNeutral;
    }
}
