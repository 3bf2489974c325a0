/*
 * Pooled AI action that buys a batch of troops from a map entity's recruitment pool into a parent
 * given by id and TroopParentType. Reinitialize caches the pool component from the seller entity.
 * CanExecute only checks that the list is non-empty, and Execute sends every troop in one
 * BuyTroops command.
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

public class AiBuyTopUpTroopsAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity, int, TroopParentType, IEnumerable<TroopReference>>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    
    private IMapEntity _buyFrom;
    private int _parentId;
    private TroopParentType _parentType;
    private IEnumerable<TroopReference> _troopsToBuy;
    private IRecruitmentPoolComponent _recruitmentPool;

    public IEnumerable<TroopReference> TroopsToBuy => _troopsToBuy;

    public override bool CanExecute => _troopsToBuy.Any();

    public void Reinitialize(IMapEntity buyFrom, int parentId, TroopParentType parentType,
        IEnumerable<TroopReference> troops)
    {
        _buyFrom = buyFrom;
        _parentId = parentId;
        _parentType = parentType;
        _troopsToBuy = troops;
        // The pool is resolved once here, so the seller must carry an IRecruitmentPoolComponent
        // when Reinitialize runs; Execute reuses this cached reference.
        _recruitmentPool = _buyFrom.GetComponent<IRecruitmentPoolComponent>();
    }

    public override Async Execute()
    {
        // ToArray turns the sequence into an array once, so all troops go in a single command,
        // unlike AiBuyTroopsAction, which sends one command per troop.
        _adventureFacade.Commands.BuyTroops(_parentId, _parentType, _troopsToBuy.ToArray(), _recruitmentPool);
        
        return Async.MakePrecompleted();
    }

    public override void Reset()
    {
        _buyFrom = null;
        // -1 marks the parent id as unset, while _parentType keeps its last value.
        _parentId = -1;
        _troopsToBuy = null;
        _recruitmentPool = null;
    }
}
