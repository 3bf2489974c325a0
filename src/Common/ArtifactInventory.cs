/*
 * Works out where an artifact goes when a hero picks it up, moves it, or receives it from another
 * owner, and returns every resulting placement as entries of an ArtifactInventoryResult with a
 * response code. It does not change state itself: it reads current placements through the facade
 * and artifact slot types and power levels through the lookup. The three public Try methods check
 * slot compatibility, collect the artifacts that would be pushed out of the target, and send those
 * to a slot or to free backpack positions. Hand slots interact, because a two-handed artifact in
 * the main hand also blocks the off hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Artifacts;

namespace SongsOfConquest.Common
{
    public class ArtifactInventory : IArtifactInventory
    {
        /// <summary>
        /// Source of artifact state, both by id and by owner and inventory slot; InventorySlot.None
        /// holds the backpack contents.
        /// </summary>
        private readonly IArtifactFacade _facade;
        /// <summary>
        /// Maps an artifact type to its ArtifactSlot category and its power level, which is used to
        /// compare artifacts when deciding what to replace.
        /// </summary>
        private readonly IArtifactLookup _lookup;
        /// <summary>
        /// Read only for the AutoequipStrongerArtifacts preference in TryPickup.
        /// </summary>
        private readonly IClientSettings _clientSettings;

        public ArtifactInventory(IArtifactFacade facade, IArtifactLookup lookup, IClientSettings clientSettings)
        {
            _facade = facade;
            _lookup = lookup;
            _clientSettings = clientSettings;
        }

        /// <summary>
        /// Tries a free equip slot first, then replacing weaker equipped artifacts when auto-equip
        /// applies, then the first free backpack position. The forceAutoequipStrongerArtifacts
        /// argument turns replacement on even when the client setting is off.
        /// </summary>
        public ArtifactInventoryResult TryPickup(int ownerId, int artifactId, bool forceAutoequipStrongerArtifacts)
        {
            IArtifactState artifact = _facade.Get(artifactId);
            ArtifactSlot artifactSlot = _lookup.GetSlot(artifact.Type);

            // A non-null result means the artifact can be equipped at once without displacing
            // anything.
            var firstFreeSlot = GetFirstFreeSlot(ownerId, artifactSlot);
            if (firstFreeSlot != null)
            {
                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Success,
                    new ArtifactInventoryResult.Entry(artifactId, firstFreeSlot.Value, 0, ownerId, true)
                );
            }

            // Reached only when every fitting equip slot is taken. Position index 0 only matters
            // for concrete slots.
            var artifactsToReplace = GetArtifactsToReplace(artifact, ownerId, artifactSlot, 0);
            // Powers of all displaced artifacts are summed. For example, a two-hander of power 6
            // against a main-hand item of 3 and an off-hand item of 2 compares 6 with 5 and wins.
            int artifactToReplacePower = artifactsToReplace.Sum(x => _lookup.GetPowerLevel(x.Type));
            var freeInventoryPositions = GetFreeBackpackPositionIndexes(ownerId);
            // The comparison is strict, so a new artifact of equal total power never replaces
            // anything and goes to the backpack.
            if ((forceAutoequipStrongerArtifacts || _clientSettings.AutoequipStrongerArtifacts) &&
                _lookup.GetPowerLevel(artifact.Type) > artifactToReplacePower)
            {
                var results = new List<ArtifactInventoryResult.Entry>();

                InventorySlot newArtifactSlot;
                // BothHands always lands in MainHand. For the other abstract slots, the new
                // artifact takes the slot of the single artifact chosen for replacement.
                if (artifactSlot.IsAbstract())
                {
                    if (artifactSlot == ArtifactSlot.BothHands)
                    {
                        newArtifactSlot = InventorySlot.MainHand;
                    }
                    else
                    {
                        newArtifactSlot = artifactsToReplace[0].EquippedInSlot;
                    }
                }
                else
                {
                    newArtifactSlot = (InventorySlot) artifactSlot;
                }

                results.Add(new ArtifactInventoryResult.Entry(artifactId, newArtifactSlot, 0, ownerId, true));
                // The i-th displaced artifact takes the i-th free backpack position, lowest free
                // gap first.
                results.AddRange(artifactsToReplace.Select((t, i) => new ArtifactInventoryResult.Entry(
                    t.Id,
                    InventorySlot.None,
                    freeInventoryPositions[i],
                    false
                )));

                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Success,
                    results.ToArray()
                );
            }

            // If there is no replacement, the artifact goes to the lowest free backpack position.
            if (freeInventoryPositions.Count >= 1)
            {
                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Success,
                    new ArtifactInventoryResult.Entry(
                        artifactId,
                        InventorySlot.None,
                        freeInventoryPositions[0],
                        ownerId,
                        true
                    )
                );
            }

            return new ArtifactInventoryResult(
                ArtifactInventoryResponse.Full
            );
        }

        /// <summary>
        /// Moves an artifact within one owner's inventory and swaps it with whatever occupies the
        /// target. Only the first displaced artifact gets the moved artifact's old slot and
        /// position; any others go to the backpack.
        /// </summary>
        public ArtifactInventoryResult TryMove(
            int ownerId,
            int artifactId,
            InventorySlot targetSlot,
            int positionIndex
        )
        {
            IArtifactState artifact = _facade.Get(artifactId);
            ArtifactSlot artifactSlot = _lookup.GetSlot(artifact.Type);

            // A backpack target is always compatible, so this only rejects equip slots the
            // artifact cannot use.
            if (!CanOccupySlot(artifactSlot, targetSlot))
            {
                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Incompatible
                );
            }

            // For a backpack target, this is the artifact at that position, if any. For an equip
            // slot, it is the current occupants, including hands blocked by a two-hander.
            var artifactsToUnequip = GetArtifactsToUnequip(ownerId, artifact, targetSlot, positionIndex);

            // Just accept the artifact if we are simply moving it in the backpack.
            if (artifactsToUnequip.Count == 0)
            {
                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Success,
                    new ArtifactInventoryResult.Entry(
                        artifactId,
                        targetSlot,
                        positionIndex,
                        false
                    )
                );
            }

            // Make sure all artifacts will find a new valid home before moving the new artifact.
            if (artifactsToUnequip.Any(unequipArtifact => !CanOccupySlot(_lookup.GetSlot(unequipArtifact.Type),
                    artifact.EquippedInSlot)))
            {
                return new ArtifactInventoryResult(ArtifactInventoryResponse.Incompatible);
            }

            var primaryArtifactToUnequip = artifactsToUnequip[0];
            var entries = new List<ArtifactInventoryResult.Entry>();

            entries.Add(new ArtifactInventoryResult.Entry(artifactId, targetSlot, positionIndex, false));
            // The swap: the first displaced artifact takes the exact slot and backpack position
            // the moved artifact is leaving.
            entries.Add(new ArtifactInventoryResult.Entry(primaryArtifactToUnequip.Id, artifact.EquippedInSlot,
                artifact.PositionIndex, false));

            artifactsToUnequip.RemoveAt(0);

            // Free positions are used up in order, shared between the extra displaced artifacts
            // and the off-hand item handled below.
            var indexesQueue = new Queue<int>(GetFreeBackpackPositionIndexes(ownerId));
            foreach (var artifactToUnequip in artifactsToUnequip)
            {
                entries.Add(new ArtifactInventoryResult.Entry(artifactToUnequip.Id, InventorySlot.None,
                    indexesQueue.Dequeue(), false));
            }

            // Move any off hand artifact we had if we're equipping a 2H primary artifact.
            if (_lookup.GetSlot(primaryArtifactToUnequip.Type) == ArtifactSlot.BothHands &&
                artifact.EquippedInSlot == InventorySlot.MainHand)
            {
                // Only the first off-hand artifact is moved out, into the next free backpack
                // position.
                var offhandArtifacts = _facade.GetForOwner(ownerId, InventorySlot.OffHand);
                if (offhandArtifacts.Length > 0)
                {
                    entries.Add(new ArtifactInventoryResult.Entry(offhandArtifacts[0].Id, InventorySlot.None,
                        indexesQueue.Dequeue(), false));
                }
            }

            return new ArtifactInventoryResult(
                ArtifactInventoryResponse.Success,
                entries.ToArray()
            );
        }

        /// <summary>
        /// Places an artifact into another owner's inventory. The first entry carries newOwnerId;
        /// displaced artifacts stay with that owner but move to backpack positions.
        /// </summary>
        public ArtifactInventoryResult TryGive(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex)
        {
            IArtifactState artifact = _facade.Get(artifactId);
            ArtifactSlot artifactSlot = _lookup.GetSlot(artifact.Type);

            if (!CanOccupySlot(artifactSlot, targetSlot))
            {
                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Incompatible
                );
            }
            
            var artifactsToUnequip = GetArtifactsToUnequip(newOwnerId, artifact, targetSlot, positionIndex);
            // If the target backpack position is taken, the call fails with Full instead of
            // swapping, because the artifact has no old slot in this owner's inventory to swap
            // into.
            if (artifactsToUnequip.Count > 0 && targetSlot == InventorySlot.None)
            {
                return new ArtifactInventoryResult(
                    ArtifactInventoryResponse.Full
                );
            }

            // Free positions belong to the receiving owner. The i-th displaced artifact takes the
            // i-th of them.
            var freePositions = GetFreeBackpackPositionIndexes(newOwnerId);
            var entries = new List<ArtifactInventoryResult.Entry>();
            entries.Add(new ArtifactInventoryResult.Entry(artifactId, targetSlot, positionIndex, newOwnerId, false));

            for (int i = 0; i < artifactsToUnequip.Count; i++)
            {
                entries.Add(new ArtifactInventoryResult.Entry(artifactsToUnequip[i].Id, InventorySlot.None, freePositions[i], false));
            }

            return new ArtifactInventoryResult(
                ArtifactInventoryResponse.Success,
                entries.ToArray()
            );
        }

        /// <summary>
        /// Returns the equip slot the artifact could enter without displacing anything, or null if
        /// every fitting slot is blocked.
        /// </summary>
        private InventorySlot? GetFirstFreeSlot(int ownerId, ArtifactSlot wantedSlot)
        {
            switch (wantedSlot)
            {
                case ArtifactSlot.None:
                    return null;

                case ArtifactSlot.BothHands:
                    // A two-hander needs both hands empty but is recorded only in MainHand.
                    return (_facade.GetForOwner(ownerId, InventorySlot.MainHand).Length > 0 || _facade.GetForOwner(ownerId, InventorySlot.OffHand).Length > 0) ? 
                        null 
                        : InventorySlot.MainHand;

                case ArtifactSlot.OffHand:
                    // The off hand also counts as taken while a two-handed artifact sits in the
                    // main hand.
                    return (_facade.GetForOwner(ownerId, InventorySlot.OffHand).Length > 0 || GetEquippedTwoHandedArtifact(ownerId) != null) ? null 
                        : (InventorySlot?) InventorySlot.OffHand;

                case ArtifactSlot.AnyHand:
                    // The main hand is preferred. If it is occupied, the off-hand rule applies,
                    // including the two-hander check.
                    return _facade.GetForOwner(ownerId, InventorySlot.MainHand).Length == 0 
                        ? InventorySlot.MainHand 
                        : GetFirstFreeSlot(ownerId, ArtifactSlot.OffHand);

                case ArtifactSlot.AnyTrinket:
                    // Trinket slots are tried in order 1, 2, 3.
                    if (_facade.GetForOwner(ownerId, InventorySlot.Trinket1).Length == 0)
                    {
                        return InventorySlot.Trinket1;
                    }
                    else if (_facade.GetForOwner(ownerId, InventorySlot.Trinket2).Length == 0)
                    {
                        return InventorySlot.Trinket2;
                    }
                    else if (_facade.GetForOwner(ownerId, InventorySlot.Trinket3).Length == 0)
                    {
                        return InventorySlot.Trinket3;
                    }
                    return null;

                default:
                    // Concrete slots are cast by underlying value, so those ArtifactSlot members
                    // must share numeric values with their InventorySlot counterparts.
                    return _facade.GetForOwner(ownerId, (InventorySlot) wantedSlot).Length > 0 ? null : (InventorySlot?) wantedSlot;
            }
        }

        /// <summary>
        /// True when an artifact of category slotA may sit in inventory slot slotB. The backpack
        /// (None) accepts every category.
        /// </summary>
        private bool CanOccupySlot(ArtifactSlot slotA, InventorySlot slotB)
        {
            if (slotB == InventorySlot.None)
            {
                return true;
            }

            switch (slotA)
            {
                case ArtifactSlot.BothHands:
                    return slotB == InventorySlot.MainHand;

                case ArtifactSlot.AnyHand:
                    return slotB == InventorySlot.MainHand || slotB == InventorySlot.OffHand;

                case ArtifactSlot.AnyTrinket:
                    return slotB == InventorySlot.Trinket1 || slotB == InventorySlot.Trinket2 || slotB == InventorySlot.Trinket3;

                default:
                    // Concrete categories match only the inventory slot with the same numeric
                    // value.
                    return slotA == (ArtifactSlot) slotB;
            }
        }

        /// <summary>
        /// Lists backpack positions to place artifacts in: gaps below the highest used index, then
        /// four positions past it. For example, items at 0, 2 and 5 give 1, 3, 4, 6, 7, 8, 9. An
        /// empty backpack gives 0 to 3, so the list is never empty.
        /// </summary>
        public List<int> GetFreeBackpackPositionIndexes(int ownerId)
        {
            const int defaultInventorySize = 4;
            var output = new List<int>();
            var artifactsInBackpack = _facade.GetForOwner(ownerId, InventorySlot.None);
            // The highest occupied index bounds the gap search. Gaps come first, so callers fill
            // holes before extending the backpack.
            var lastArtifact = artifactsInBackpack
                .OrderByDescending(i => i.PositionIndex)
                .FirstOrDefault();

            if (lastArtifact != null)
            {
                // Find all free slots within the backpack range.
                for (int i = 0; i < lastArtifact.PositionIndex; i++)
                {
                    bool isFreeSlot = artifactsInBackpack.All(x => x.PositionIndex != i);
                    if (isFreeSlot)
                    {
                        output.Add(i);
                    }
                }

                // Push outside of the backpack range by up to 4 slots.
                for (int i = 1; i <= defaultInventorySize; i++)
                {
                    output.Add(lastArtifact.PositionIndex + i);
                }
            }
            else
            {
                // Empty backpack: return the first slots.
                for (int i = 0; i < defaultInventorySize; i++)
                {
                    output.Add(i);
                }
            }

            return output;
        }

        /// <summary>
        /// Collects the artifacts that must leave so newArtifact can occupy slot (or a backpack
        /// position). The result holds no nulls and may be empty.
        /// </summary>
        private List<IArtifactState> GetArtifactsToUnequip(int ownerId, IArtifactState newArtifact, InventorySlot slot, int positionIndex)
        {
            var results = new List<IArtifactState>();

            switch (slot)
            {
                case InventorySlot.None:
                    // Backpack targets yield at most the one artifact at positionIndex. If there
                    // is none, it yields null, which is removed below.
                    results.Add(_facade.GetForOwner(ownerId, slot).FirstOrDefault(x => x.PositionIndex == positionIndex));
                    break;
                
                case InventorySlot.MainHand:
                    results.AddRange(_facade.GetForOwner(ownerId, InventorySlot.MainHand));
                    // A two-handed newcomer clears the off hand as well as the main hand.
                    if (_lookup.GetSlot(newArtifact.Type) == ArtifactSlot.BothHands)
                    {
                        results.AddRange(_facade.GetForOwner(ownerId, InventorySlot.OffHand));
                    }
                    break;

                case InventorySlot.OffHand:
                    results.AddRange(_facade.GetForOwner(ownerId, InventorySlot.OffHand));
                    
                    // Filling the off hand also evicts a two-hander holding the main hand.
                    var primary = GetEquippedTwoHandedArtifact(ownerId);
                    if (primary != null)
                    {
                        results.Add(primary);
                    }
                    break;

                default:
                    results.AddRange(_facade.GetForOwner(ownerId, slot));
                    break;
            }

            // Cleanup potential null artifacts before returning.
            results.RemoveAll(artifact => artifact == null);

            return results;
        }

        /// <summary>
        /// Chooses which equipped artifacts TryPickup would displace. For AnyHand and AnyTrinket it
        /// picks a single weakest one; other categories displace all current occupants of the
        /// matching slot.
        /// </summary>
        private List<IArtifactState> GetArtifactsToReplace(IArtifactState newArtifact, int ownerId, ArtifactSlot slot, int positionIndex)
        {
            switch (slot)
            {
                case ArtifactSlot.AnyHand:
                    return GetArtifactsToReplaceAnyHand(ownerId);

                case ArtifactSlot.AnyTrinket:
                    return GetArtifactsToReplaceAnyTrinket(ownerId);

                case ArtifactSlot.BothHands:
                    // Uses the MainHand rules, so the off-hand contents are included for the
                    // two-handed newcomer.
                    return GetArtifactsToUnequip(ownerId, newArtifact, InventorySlot.MainHand, 0);

                default:
                    return GetArtifactsToUnequip(ownerId, newArtifact, (InventorySlot) slot, positionIndex);
            }
        }

        /// <summary>
        /// Indexes both hands directly, so it depends on GetFirstFreeSlot having found no free
        /// hand. A two-hander in the main hand is always the one replaced.
        /// </summary>
        private List<IArtifactState> GetArtifactsToReplaceAnyHand(int ownerId)
        {
            var mainHand = _facade.GetForOwner(ownerId, InventorySlot.MainHand)[0];
            if (_lookup.GetSlot(mainHand.Type) == ArtifactSlot.BothHands)
            {
                return new List<IArtifactState> { mainHand };
            }

            var offHand = _facade.GetForOwner(ownerId, InventorySlot.OffHand)[0];
            // Ties go to the off hand. For example, main 4 and off 4 replaces the off-hand item,
            // while main 3 and off 4 replaces the main-hand item.
            if (_lookup.GetPowerLevel(mainHand.Type) < _lookup.GetPowerLevel(offHand.Type))
            {
                return new List<IArtifactState> { mainHand };
            }

            return new List<IArtifactState> { offHand };
        }

        /// <summary>
        /// Picks the single lowest-power trinket. It indexes all three slots, so all three must be
        /// occupied.
        /// </summary>
        private List<IArtifactState> GetArtifactsToReplaceAnyTrinket(int ownerId)
        {
            var trinket1 = _facade.GetForOwner(ownerId, InventorySlot.Trinket1)[0];
            var trinket2 = _facade.GetForOwner(ownerId, InventorySlot.Trinket2)[0];
            var trinket3 = _facade.GetForOwner(ownerId, InventorySlot.Trinket3)[0];

            var trinket1PowerLevel = _lookup.GetPowerLevel(trinket1.Type);
            var trinket2PowerLevel = _lookup.GetPowerLevel(trinket2.Type);
            var trinket3PowerLevel = _lookup.GetPowerLevel(trinket3.Type);

            // Trinket 1 wins only if strictly lowest, so ties go to later slots. For example,
            // powers 2, 2, 5 select trinket 2, and 3, 3, 3 select trinket 3.
            if (trinket1PowerLevel < trinket2PowerLevel && trinket1PowerLevel < trinket3PowerLevel)
            {
                return new List<IArtifactState> { trinket1 };
            }

            if (trinket2PowerLevel < trinket3PowerLevel)
            {
                return new List<IArtifactState> { trinket2 };
            }

            return new List<IArtifactState> { trinket3 };
        }

        /// <summary>
        /// Returns the main-hand artifact only if its category is BothHands, otherwise null.
        /// </summary>
        private IArtifactState GetEquippedTwoHandedArtifact(int ownerId)
        {
            var mainArtifact = _facade.GetForOwner(ownerId, InventorySlot.MainHand);
            return mainArtifact.Length > 0 && _lookup.GetSlot(mainArtifact[0].Type) == ArtifactSlot.BothHands 
                ? mainArtifact[0] 
                : null;
        }
    }
}
