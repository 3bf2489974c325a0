/*
 * Pooled AI action that buys troops from a map entity's recruitment pool for a parent given by id
 * and type, sending one BuyTroops command per troop. TroopsToBuy has a public setter, so callers
 * can replace the list between Reinitialize and Execute. CanExecute reads the list at call time.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

public class AiBuyTroopsAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity, int, TroopParentType, IEnumerable<TroopReference>>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    
    private IMapEntity _buyFrom;
    private int _parentId;
    private TroopParentType _parentType;
    public IEnumerable<TroopReference> TroopsToBuy { get; set; }
    private IRecruitmentPoolComponent _recruitmentPool;

    public override bool CanExecute => TroopsToBuy.Any();

    public void Reinitialize(IMapEntity purchaseFrom, int parentId, TroopParentType parentType,
        IEnumerable<TroopReference> troops)
    {
        _buyFrom = purchaseFrom;
        _parentId = parentId;
        _parentType = parentType;
        TroopsToBuy = troops;
        // The recruitment pool is read from the seller once, so the entity must have that
        // component at this point.
        _recruitmentPool = _buyFrom.GetComponent<IRecruitmentPoolComponent>();
    }

    public override Async Execute()
    {
        // Each troop is wrapped in a one-element array and bought in its own command, in
        // enumeration order; a lazy sequence is evaluated again here after the Any call in
        // CanExecute.
        foreach (TroopReference troopReference in TroopsToBuy)
        {
            _adventureFacade.Commands.BuyTroops(_parentId, _parentType, new [] { troopReference }, _recruitmentPool);
        }

        return Async.MakePrecompleted();
    }

    public override void Reset()
    {
        _buyFrom = null;
        _parentId = -1;
        TroopsToBuy = null;
        _recruitmentPool = null;
    }
}
