/*
 * Buys troops for the AI from a map entity's recruitment pool and places them under a given
 * parent, which may be a commander or a map entity. Reinitialize records the seller, the parent's
 * id and type, and the requested troops, and it looks up the seller's recruitment pool component.
 * Execute then issues a single buy command for all troops and returns an already-completed Async.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

public class AiTopUpTroopsAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity, int, TroopParentType, IEnumerable<TroopReference>>
{
    [Inject]
    private ICommonAdventureFacade _adventureFacade;
    private IMapEntity _buyFrom;
    private int _parentId;
    private TroopParentType _parentType;
    private IEnumerable<TroopReference> _troopsToTopUp;
    private IRecruitmentPoolComponent _recruitmentPool;

    public override bool CanExecute
    {
        // The stored enumerable is enumerated here and again by ToArray in Execute, so a lazy
        // sequence is evaluated twice.
        get { return _troopsToTopUp.Any(); }
    }

    public void Reinitialize(IMapEntity buyFrom, int parentId, TroopParentType parentType, IEnumerable<TroopReference> troops)
    {
        _buyFrom = buyFrom;
        _parentId = parentId;
        _parentType = parentType;
        _troopsToTopUp = troops;
        _recruitmentPool = _buyFrom.GetComponent<IRecruitmentPoolComponent>();
    }

    public override Fennelia.Utilities.Async Execute()
    {
        _adventureFacade.Commands.BuyTroops(_parentId, _parentType, _troopsToTopUp.ToArray(), _recruitmentPool);
        return Fennelia.Utilities.Async.MakePrecompleted();
    }

    public override void Reset()
    {
        _buyFrom = null;
        // _parentType is left unchanged; the next Reinitialize overwrites every field.
        _parentId = -1;
        _troopsToTopUp = null;
        _recruitmentPool = null;
    }
}
