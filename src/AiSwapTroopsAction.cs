/*
 * Pooled AI action that swaps troops between a source, which is either a map entity or a
 * commander, and a commander, pairing the two troop lists by position. The two Reinitialize
 * overloads differ only in which source field they fill, and SwapInFromId and SwapInFromType
 * choose the source by checking the commander field first. CanExecute needs both lists to be
 * non-empty. Execute issues one SwapTroopPlace per pair and returns a precompleted Async.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

public class AiSwapTroopsAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity, ICommanderState, IEnumerable<ITroopState>, IEnumerable<ITroopState>>,
    IReinitializable<ICommanderState, ICommanderState, IEnumerable<ITroopState>, IEnumerable<ITroopState>>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    private IEnumerable<ITroopState> _troopsToSwapIn;
    private IEnumerable<ITroopState> _troopsToSwapOut;
    private IMapEntity _swapFromMapEntity;
    /// <summary>
    /// Set only by the commander overload. When it is non-null it takes priority over
    /// _swapFromMapEntity, and the map-entity overload does not clear it, so it depends on Reset
    /// having nulled it.
    /// </summary>
    private ICommanderState _swapFromCommander;
    private ICommanderState _swapToCommander;

    public override bool CanExecute => _troopsToSwapIn.Any() && _troopsToSwapOut.Any();

    public void Reinitialize(IMapEntity swapFromMapEntity, ICommanderState swapToCommander, IEnumerable<ITroopState> troopsToSwapIn, IEnumerable<ITroopState> troopsToSwapOut)
    {
        _swapFromMapEntity = swapFromMapEntity;
        _swapToCommander = swapToCommander;
        _troopsToSwapIn = troopsToSwapIn;
        _troopsToSwapOut = troopsToSwapOut;
    }

    public void Reinitialize(ICommanderState swapFromCommander, ICommanderState swapToCommander, IEnumerable<ITroopState> troopsToSwapIn, IEnumerable<ITroopState> troopsToSwapOut)
    {
        _swapFromCommander = swapFromCommander;
        _swapToCommander = swapToCommander;
        _troopsToSwapIn = troopsToSwapIn;
        _troopsToSwapOut = troopsToSwapOut;
    }

    public override Fennelia.Utilities.Async Execute()
    {
        SwapTroops();
        
        return Fennelia.Utilities.Async.MakePrecompleted();
    }

    private void SwapTroops()
    {
        // Only the first min(in, out) pairs are swapped; with 3 troops in and 2 out, two swaps run
        // and the third incoming troop is left alone.
        int baseTroopsCount = _troopsToSwapIn.Count();
        int dependingTroopsCount = _troopsToSwapOut.Count();
        ITroopState[] arrayTroopsToSwapIn = _troopsToSwapIn.ToArray();
        ITroopState[] arrayTroopsToSwapOut = _troopsToSwapOut.ToArray();
        HashSet<int> swappedTroops = new HashSet<int>();
        
        for (int i = 0; i < MathF.Min(baseTroopsCount, dependingTroopsCount); i++)
        {
            ITroopState troopToSwapIn = arrayTroopsToSwapIn[i];
            ITroopState troopToSwapOut = arrayTroopsToSwapOut[i];
            
            // The set stops any troop from taking part in more than one swap. Because &&
            // short-circuits, the outgoing troop's hash is only added when the incoming one was
            // new. If the outgoing troop was already used, the incoming one stays recorded anyway
            // and is not swapped.
            if (swappedTroops.Add(arrayTroopsToSwapIn[i].GetHashCode()) && swappedTroops.Add(arrayTroopsToSwapOut[i].GetHashCode()))
            {
                // The outgoing troop's parent is always passed as a commander, using the troop's
                // own ParentId.
                _adventureFacade.Commands.SwapTroopPlace(troopToSwapIn.Id, troopToSwapIn.FormationIndex,
                    SwapInFromId(), SwapInFromType(), 
                    troopToSwapOut.Id, troopToSwapOut.FormationIndex, troopToSwapOut.ParentId, TroopParentType.Commander);
            }
        }
    }

    private int SwapInFromId()
    {
        // The commander's id wins when a commander is set; otherwise the map entity's id is used.
        return _swapFromCommander?.Id ?? _swapFromMapEntity.Id;
    }

    private TroopParentType SwapInFromType()
    {
        return _swapFromCommander != null ? TroopParentType.Commander : TroopParentType.MapEntity;
    }

    public override void Reset()
    {
        base.Reset();
        _swapFromMapEntity = null;
        _swapFromCommander = null;
        _swapToCommander = null;
        _troopsToSwapIn = null;
        _troopsToSwapOut = null;
    }
}
