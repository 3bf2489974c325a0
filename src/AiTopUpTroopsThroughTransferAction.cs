/*
 * Tops up AI troops by moving units between existing troops. For each transfer entry, Execute
 * splits the given amount off the source troop into the destination troop's formation under the
 * destination's parent. Reinitialize stores the list, CanExecute requires it to be non-empty, and
 * Reset clears it before the instance returns to the pool.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using Zenject;

public class AiTopUpTroopsThroughTransferAction : AbstractPoolableAdventureAction, IReinitializable<IEnumerable<TroopTransferData>>
{
    [Inject]
    private ICommonAdventureFacade _adventureFacade;
    private IEnumerable<TroopTransferData> _troopsToTopUp;

    public override bool CanExecute
    {
        get { return _troopsToTopUp.Any(); }
    }

    public void Reinitialize(IEnumerable<TroopTransferData> troops)
    {
        _troopsToTopUp = troops;
    }

    public override Fennelia.Utilities.Async Execute()
    {
        foreach (var troopToTopUp in _troopsToTopUp)
        {
            // Issues one split per entry, in list order; the amount comes from the entry and not
            // from the source troop's size.
            _adventureFacade.Commands.SplitTroop(
                troopToTopUp.FromTroop.Id, 
                troopToTopUp.Amount, 
                troopToTopUp.DestinationTroop.FormationIndex, 
                troopToTopUp.DestinationTroop.ParentId, 
                troopToTopUp.DestinationTroop.ParentType);
        }
        
        return Fennelia.Utilities.Async.MakePrecompleted();
    }

    public override void Reset()
    {
        _troopsToTopUp = null;
    }
}
