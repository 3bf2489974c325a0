/*
 * Pooled AI action that tops up troops by splitting amounts from source troops into destination
 * troops, with one SplitTroop per TroopTransferData. Each split lands in the destination's
 * formation index and parent. CanExecute only checks that there is at least one transfer, and
 * Execute returns a precompleted Async after sending all splits.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

public class AiTransferTopUpTroopsAction : AbstractPoolableAdventureAction, IReinitializable<IEnumerable<TroopTransferData>>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    
    private IEnumerable<TroopTransferData> _troopsToTopUp;

    public override bool CanExecute => _troopsToTopUp.Any();

    public void Reinitialize(IEnumerable<TroopTransferData> troops)
    {
        _troopsToTopUp = troops;
    }

    public override Async Execute()
    {
        foreach (TroopTransferData troopTransfer in _troopsToTopUp)
        {
            int transferAmount = troopTransfer.Amount;
            
            // Decrease the transfer amount by 1 so a commander's last troop does not end up with size 0.
            if (troopTransfer.FromTroop.ParentType == TroopParentType.Commander)
            {
                IEnumerable<ITroopState> troops = _adventureFacade.Troops.GetForCommander(troopTransfer.FromTroop.ParentId);
    
                // The reduction applies only when the source commander has exactly one troop and
                // the requested amount equals that troop's Reference.Size. Example: a lone troop
                // of size 20 with an amount of 20 transfers 19, while an amount of 15 is sent
                // unchanged.
                if (troops.Count() == 1)
                {
                    ITroopState lastTroop = troops.First();
    
                    if (transferAmount == lastTroop.Reference.Size)
                    {
                        transferAmount--;
                    }
                }
            }
            
            _adventureFacade.Commands.SplitTroop(troopTransfer.FromTroop.Id, transferAmount, troopTransfer.DestinationTroop.FormationIndex, troopTransfer.DestinationTroop.ParentId, troopTransfer.DestinationTroop.ParentType);
        }

        return Async.MakePrecompleted();
    }

    public override void Reset()
    {
        // Clearing the list keeps a pooled instance from holding the previous transfers.
        _troopsToTopUp = null;
    }
}
