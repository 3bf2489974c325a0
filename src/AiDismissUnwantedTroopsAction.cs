/*
 * Dismisses troops the AI no longer wants from a commander at a map entity, but only when the
 * commander has no free command slots. While the entity's troop storage has room, each unwanted
 * troop's full size is split into the next free storage formation; once storage is full, the
 * remaining troops are removed. Reinitialize captures the entity, commander and troop list and
 * derives the free-slot count that CanExecute checks. Execute then issues the commands and
 * auto-merges both sides, and Reset clears the references so the pooled instance can be reused.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Map;
using Zenject;

public class AiDismissUnwantedTroopsAction: AbstractPoolableAdventureAction, IReinitializable<IMapEntity, ICommanderState, IEnumerable<ITroopState>>
{
    [Inject]
    private ICommonAdventureFacade _adventureFacade;
    private IMapEntity _mapEntity;
    private ICommanderState _commander;
    private IEnumerable<ITroopState> _unwantedTroops;
    private int _freeCommanderSlots;

    public override bool CanExecute
    {
        // Runs only when there is something to dismiss and the commander is exactly at its limit:
        // Command 5 with 5 troops gives 0 and allows execution, while 4 troops gives 1 and does
        // not; a negative count also blocks it.
        get { return _unwantedTroops.Any() && _freeCommanderSlots == 0; }
    }

    public void Reinitialize(IMapEntity mapEntity, ICommanderState commander, IEnumerable<ITroopState> unwantedTroops)
    {
        _mapEntity = mapEntity;
        _commander = commander;
        _unwantedTroops = unwantedTroops;
        // Computed once here as Command minus the current troop count, so troop changes made after
        // this call are not seen until the next Reinitialize.
        _freeCommanderSlots = commander.Stats.Command.GetValue() - (_adventureFacade.Troops.GetForCommander(commander.Id).Count());
    }

    public override Fennelia.Utilities.Async Execute()
    {
        DismissUnwantedTroops(_unwantedTroops);
        return Fennelia.Utilities.Async.MakePrecompleted();
    }

    private void DismissUnwantedTroops(IEnumerable<ITroopState> unwantedTroops)
    {
        var maxNumberOfTroops = _adventureFacade.MapEntities.GetTroopStorageSlots(_mapEntity.Id);
        var storedTroops = _adventureFacade.MapEntities.GetStoredTroops(_mapEntity.Id);
        // For example, 7 storage slots with 5 stored troops leaves 2, so the first two unwanted
        // troops are stored and the rest are removed.
        var freeSlotsInMapEntity = maxNumberOfTroops - storedTroops.Length;
        
        var firstAvailableFormation = BattleMapUtility.GetAvailableFormationIndex(_adventureFacade.MapEntities.GetStoredTroops(_mapEntity.Id));
        
        // One formation index is dequeued per stored troop, and Dequeue throws on an empty queue,
        // so the queue must hold at least freeSlotsInMapEntity entries.
        var availableFormations = new Queue<int>(BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(storedTroops)));
        
        foreach(var unwantedTroop  in unwantedTroops)
        {
            if (freeSlotsInMapEntity > 0)
            {
                _adventureFacade.Commands.SplitTroop(unwantedTroop.Id, unwantedTroop.Stats.Size, availableFormations.Dequeue(), _mapEntity.Id, TroopParentType.MapEntity);
                freeSlotsInMapEntity--;
            }
            else
            {
                _adventureFacade.Commands.RemoveTroop(unwantedTroop.Id);
            }
        }

        // Runs after every split and removal, so merging works on the final troop sets of both the
        // commander and the map entity.
        AutoMergeTroops();
    }

    private void AutoMergeTroops()
    {
        _adventureFacade.Commands.AutoMergeTroops(_commander.Id, TroopParentType.Commander);
        _adventureFacade.Commands.AutoMergeTroops(_mapEntity.Id, TroopParentType.MapEntity);
    }

    /// <summary>
    /// _freeCommanderSlots is not cleared here; it is recomputed by the next Reinitialize.
    /// </summary>
    public override void Reset()
    {
        _mapEntity = null;
        _commander = null;
        _unwantedTroops = null;
    }
}
