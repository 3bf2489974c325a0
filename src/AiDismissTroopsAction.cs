/*
 * Pooled AI action that gets rid of unwanted troops held by a map entity. For each troop not yet
 * handled, it first splits the troop into free storage slots. Whatever does not fit is merged into
 * stored troops with the same reference, and any remainder is disbanded. _removedTroops records
 * the ids that have been fully moved out or removed, so a troop is not processed twice until Reset
 * clears that set together with the entity and the troop list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Map;
using UnityEngine;
using Zenject;

public class AiDismissTroopsAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity, IEnumerable<ITroopState>>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;

    /// <summary>
    /// Holds the ids of troops already fully split away or disbanded; it persists across Execute
    /// calls until Reset clears it.
    /// </summary>
    private HashSet<int> _removedTroops = new HashSet<int>();
    private IMapEntity _mapEntity;
    private IEnumerable<ITroopState> _unwantedTroops;

    public override bool CanExecute => _unwantedTroops.Any();

    public void Reinitialize(IMapEntity mapEntity, IEnumerable<ITroopState> unwantedTroops)
    {
        _mapEntity = mapEntity;
        _unwantedTroops = unwantedTroops;
    }

    public override Fennelia.Utilities.Async Execute()
    {
        foreach (ITroopState unwantedTroop in _unwantedTroops)
        {
            // Skips ids that were handled earlier, for example when the same troop appears twice
            // in the list or an earlier Execute already dealt with it.
            if (!_removedTroops.Contains(unwantedTroop.Id))
            {
                DismissUnwantedTroop(unwantedTroop);
            }
        }

        return Fennelia.Utilities.Async.MakePrecompleted();
    }

    private void DismissUnwantedTroop(ITroopState troop)
    {
        // remainingTroops is the part of the troop's size that found no empty slot.
        int remainingTroops = TryToMoveToEmptySlots(troop);

        // Only a positive remainder goes on to merging and disbanding; zero means the troop was
        // fully moved out and is already recorded in _removedTroops.
        if (remainingTroops > 0)
        {
            TryToMergeThenDisband(troop, remainingTroops);
            return;
        }

        if (remainingTroops < 0)
        {
            Debug.LogWarning($"Remaining troops in TroopId: {troop.Id} after moving them to empty slots are {remainingTroops}, which is invalid");
        }
    }

    /// <summary>
    /// Splits the troop into as many free storage slots as exist, with each piece at most the
    /// entity's max troop size, and returns the size left over. Example: 5 slots with 3 stored
    /// leaves 2 free; a size of 30 with a max of 12 gives splits of 12 and 12 and returns 6.
    /// </summary>
    private int TryToMoveToEmptySlots(ITroopState troop)
    {
        int storageSlots = _adventureFacade.MapEntities.GetTroopStorageSlots(_mapEntity.Id);
        ITroopState[] storedTroops = _adventureFacade.MapEntities.GetStoredTroops(_mapEntity);
        int availableStorageSlots = storageSlots - storedTroops.Length;
        // Free formation indexes are queued so that each split lands in a different one; the loop
        // dequeues one index per split.
        Queue<int> availableFormations = new Queue<int>(
            BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(storedTroops)));
        int maxSpendingSize =
            _adventureFacade.GetMaxTroopSize(troop.Reference, TroopParentType.MapEntity, _mapEntity.Id);
        int size = troop.Stats.Size;
        
        while(availableStorageSlots > 0 && size > 0)
        {
            int spendingSize = Mathf.Min(size, maxSpendingSize);
        
            _adventureFacade.Commands.SplitTroop(troop.Id, spendingSize, availableFormations.Dequeue(), _mapEntity.Id, TroopParentType.MapEntity);
        
            availableStorageSlots--;
            size -= spendingSize;
        }

        // Only a troop that was moved out completely is recorded here; after a partial move the
        // caller still has to merge or disband the rest.
        if (size == 0)
        {
            _removedTroops.Add(troop.Id);
        }

        return size;
    }

    /// <summary>
    /// Moves the leftover amount into stored troops with an equal Reference, in the order
    /// GetStoredTroops returns them, and stops once nothing is left. If any amount remains, the
    /// whole unwanted troop is removed. The return value is the amount that could not be merged,
    /// which DismissUnwantedTroop does not use.
    /// </summary>
    private int TryToMergeThenDisband(ITroopState unwantedTroop, int amountToGetRidOf)
    {
        // Stored troops are read again here because the splits in TryToMoveToEmptySlots may have
        // added to them.
        ITroopState[] storedTroops = _adventureFacade.MapEntities.GetStoredTroops(_mapEntity);
        
        if (storedTroops.Any())
        {
            foreach (ITroopState storedTroop in storedTroops)
            {
                if (unwantedTroop.Reference.Equals(storedTroop.Reference))
                {
                    amountToGetRidOf =
                        TryToMerge(unwantedTroop, storedTroop, amountToGetRidOf);

                    if (amountToGetRidOf == 0)
                    {
                        break;
                    }
                }
            }

            if (amountToGetRidOf > 0)
            {
                Disband(unwantedTroop);
            }
        }
        else
        {
            // With no stored troops there is nothing to merge into, so any positive amount is
            // disbanded straight away; a zero or negative amount is only logged.
            if (amountToGetRidOf > 0)
            {
                Disband(unwantedTroop);
            }
            else
            {
                Debug.LogWarning($"Tried to merge and/or throw away {amountToGetRidOf} number of troops from TroopId: {unwantedTroop.Id}, which is not possible");
            }
        }

        return amountToGetRidOf;
    }

    /// <summary>
    /// Moves as much as the target has room for from the source troop into the target's formation
    /// via SplitTroop, then returns what is still left. Example: 10 to get rid of with room for 4
    /// moves 4 and returns 6; with room for 15 it moves 10 and returns 0.
    /// </summary>
    private int TryToMerge(ITroopState troopToMerge, ITroopState troopToMergeInto, int amountToGetRidOf)
    {
        int amountLeft = troopToMergeInto.AmountOfRoomLeft();
        int amountToMove = Mathf.Min(amountToGetRidOf, amountLeft);
        
        if (amountToMove > 0)
        {
            _adventureFacade.Commands.SplitTroop(troopToMerge.Id, amountToMove, troopToMergeInto.FormationIndex, _mapEntity.Id, TroopParentType.MapEntity);
            amountToGetRidOf -= amountToMove;
        }

        if (amountToGetRidOf < 0)
        {
            Debug.LogWarning($"Remaining troops after merge from TroopId: {troopToMerge.Id} to TroopId:{troopToMergeInto.Id} is {amountToGetRidOf}, which is invalid");
        }
        
        return amountToGetRidOf;
    }

    /// <summary>
    /// Removes the troop and records its id, so later passes skip it.
    /// </summary>
    private void Disband(ITroopState unwantedTroop)
    {
        _adventureFacade.Commands.RemoveTroop(unwantedTroop.Id);
        _removedTroops.Add(unwantedTroop.Id);
    }

    public override void Reset()
    {
        _mapEntity = null;
        _unwantedTroops = null;
        // Clearing the set lets a pooled instance start with no troops marked as handled.
        _removedTroops.Clear();
    }
}
