/*
 * Pooled AI action that sells one building map entity. Reinitialize stores the entity, and Execute
 * sends SellBuilding for its id and returns a precompleted Async without waiting for the command.
 */
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

public class AiSellBuildingAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity>
{
    private IMapEntity _buildingToSell;
    [Inject] private ICommonAdventureFacade _adventureFacade;

    public override bool CanExecute { get; }

    public void Reinitialize(IMapEntity buildingToSell)
    {
        _buildingToSell = buildingToSell;
    }

    public override Async Execute()
    {
        _adventureFacade.Commands.SellBuilding(_buildingToSell.Id);
        return Async.MakePrecompleted();
    }

    /// <summary>
    /// The building reference is cleared after the base reset, so the pooled instance holds no
    /// stale entity.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        _buildingToSell = null;
    }
}
