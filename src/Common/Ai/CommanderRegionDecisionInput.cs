/*
 * Assembles, per commander id, the AI's picture of which region a commander is in and which region
 * it has chosen to pursue. Create reads the selected-region entry from the blackboard and checks
 * it against the region manager. If the entry is stale it tries to re-anchor it through the
 * terrain, then either copies its reason, high value position and transit details or removes the
 * entry and keeps the defaults. It then adds the commander's current region from the terrain and
 * the transit entity, if any, and packs everything into Data.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderRegionDecisionInput :
        AbstractDecisionInputCache<int, CommanderRegionDecisionInput.Data>
    {
        [Inject] 
        private ILocalizationHandler _localization;
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IAiTerrain _aiTerrain;
        [Inject]
        private IRegionManager<AdventureRegionData> _regionManager;

        public CommanderRegionDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create(int commanderId)
        {
            ICommanderState commander = AdventureFacade.Commanders.Get(commanderId);

            // Defaults
            IRegion<AdventureRegionData> selectedRegion = null;
            // These defaults describe a commander with no selected region: no reason, a zero high
            // value position, no transit position, and an entity id of -1, which later means no
            // transit entity is looked up.
            SelectReason selectedReason = SelectReason.None;
            Vector2Int highValuePosition = Vector2Int.zero;
            Vector2Int? transitPosition = null;
            int transitEntityId = -1;

            if (Blackboard.TryGetSelectedRegionData(commander, out SelectedRegionBlackboardObject selectedRegionObject))
            {
                bool shouldSetRegion = true;

                // When the stored region id is no longer in the manager, currentlyIterating stays
                // null, and the check below treats that the same as a dirty or disposed region.
                _regionManager.Data.All.TryGetValue(selectedRegionObject.RegionId, out IRegion<AdventureRegionData> currentlyIterating);
                if (selectedRegionObject.IsDirty || currentlyIterating == null || currentlyIterating.IsDisposed)
                {
                    // Restoring may rewrite RegionId and IsDirty on the blackboard object itself,
                    // so the branches below read the updated entry.
                    shouldSetRegion = TryRestoreRegionBlackboardObject(selectedRegionObject, commander);
                }

                // Ready to set region!
                if (shouldSetRegion)
                {
                    // A clean entry here means either no restore was needed or the restore
                    // succeeded; the indexer then reads the region under that id, which the
                    // restore may have replaced.
                    if (!selectedRegionObject.IsDirty)
                    {
                        selectedRegion = _regionManager.Data.All[selectedRegionObject.RegionId];
                        selectedReason = selectedRegionObject.Reason;
                        highValuePosition = selectedRegionObject.HighValuePosition;
                        // The transit position is carried over only while the entry is in transit;
                        // otherwise it stays null, which makes Data.IsInTransit false.
                        transitPosition =
                            selectedRegionObject.IsInTransit
                            ? (Vector2Int?)selectedRegionObject.TransitPosition
                            : null;
                        transitEntityId = selectedRegionObject.TransitEntityId;
                    }
                    else
                    {
                        // An entry still marked dirty is dropped from the blackboard, so every
                        // selection field keeps its default in this snapshot.
                        UnityEngine.Debug.LogWarning($"Undefined situation. Failed to restore dirty region even if it was signalled otherwise. Fallback to remove selected region data for {LocalizedName(commander)}");
                        // we need to return something reasonable, if we failed to restore the selected region - assume there is no dirty region
                        Blackboard.RemoveObject(selectedRegionObject);
                    }
                }
                else
                {
                    // A failed restore also drops the entry, so a later Create for this commander
                    // starts without a selected region unless one is stored again.
                    UnityEngine.Debug.LogWarning($"Failed to restore dirty region. Fallback to remove selected region data for {LocalizedName(commander)}");
                    // we need to return something reasonable, if we failed to restore the selected region - assume there is no dirty region
                    Blackboard.RemoveObject(selectedRegionObject);
                }
            }

            IRegion<AdventureRegionData> currentRegion = _aiTerrain.GetRegion(commander);
            // A missing current region is only logged, and Data is still built with a null
            // CurrentRegion.
            if (currentRegion == null)
            {
                UnityEngine.Debug.LogError($"Commander {LocalizedName(commander)} (Id:{commander.Id}) could not find a region for it's position {commander.Position}. " +
                    $"This will result in undefined behavior for the AI");
            }

            // -1 marks that there is no transit entity, so only a real id reaches the map entity
            // lookup.
            IMapEntity transitEntity = transitEntityId != -1
                ? _adventureFacade.MapEntities.Get(transitEntityId)
                : null;

            return new Data(commanderId: commander.Id,
                selectedReason: selectedReason,
                currentRegion: currentRegion,
                selectedRegion: selectedRegion,
                highValuePosition: highValuePosition,
                transitPosition: transitPosition,
                transitEntity: transitEntity);
        }
        /// <summary>
        /// Tries to re-anchor the selected region to whatever region now holds the high value
        /// position; returns true only when a region is found there and the object ends up clean.
        /// </summary>
        public bool TryRestoreRegionBlackboardObject(SelectedRegionBlackboardObject selectedRegionObject,
            ICommanderState commander)
        {
            // The looked-up region may be null when its id is gone from the manager; it is still
            // passed to the terrain together with the high value position.
            _regionManager.Data.All.TryGetValue(selectedRegionObject.RegionId, out IRegion<AdventureRegionData> potentiallyDirtyRegion);

            var regionAtPosition = _aiTerrain.RestoreRegionFromPosition(potentiallyDirtyRegion, selectedRegionObject.HighValuePosition);
            // When no region is found, the id and dirty flag are left unchanged and the restore
            // fails, even for an entry whose region id is merely missing from the manager.
            if (regionAtPosition != null)
            {
                selectedRegionObject.RegionId = regionAtPosition.Id;
                // The entry stays dirty when the region found at the position is itself disposed,
                // and the method then returns false.
                selectedRegionObject.IsDirty = regionAtPosition != null && regionAtPosition.IsDisposed;
            }

            return regionAtPosition != null && !selectedRegionObject.IsDirty;
        }
        private string LocalizedName(ICommanderState commander)
        {
            // Resolves the commander definition's name key through localization for the log
            // messages above.
            return _localization.GetText(_adventureFacade.Commanders.GetDefinition(commander).NameKey);
        }
        /// <summary>
        /// Snapshot returned by Create. SelectedRegion and TransitEntity may be null, and
        /// CurrentRegion is null when the terrain found no region.
        /// </summary>
        public class Data
        {
            public readonly int CommanderId;
            public readonly SelectReason SelectedReason;
            public readonly IRegion<AdventureRegionData> CurrentRegion;
            public readonly IRegion<AdventureRegionData> SelectedRegion;
            public readonly Vector2Int HighValuePosition;
            public Vector2Int? TransitPosition;
            public readonly IMapEntity TransitEntity;

            /// <summary>
            /// True both when no region is selected and when the selected region has been disposed
            /// after the snapshot was built.
            /// </summary>
            public bool SelectedRegionIsDirty => SelectedRegion == null || SelectedRegion.IsDisposed;

            /// <summary>
            /// Requires both a selected region and a transit position; with Create's defaults both
            /// are missing, so this is false.
            /// </summary>
            public bool IsInTransit => SelectedRegion != null && TransitPosition.HasValue;
            public Data(int commanderId, SelectReason selectedReason, IRegion<AdventureRegionData> currentRegion, IRegion<AdventureRegionData> selectedRegion, Vector2Int highValuePosition, Vector2Int? transitPosition, IMapEntity transitEntity)
            {
                CommanderId = commanderId;
                SelectedReason = selectedReason;
                CurrentRegion = currentRegion;
                TransitPosition = transitPosition;
                TransitEntity = transitEntity;
                SelectedRegion = selectedRegion;
                HighValuePosition = highValuePosition;
            }
        }
    }
}
