/*
 * Pooled AI action that raises a map entity's level by one for a team. CanExecute requires an
 * ILevelComponent, a next level within MaxLevel, a budget that covers that level's cost at the
 * shared Level_75 priority, and a successful CanLevelUpMapEntity. Execute then sends
 * LevelUpMapEntity and returns a precompleted Async.
 */
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Decision;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

public class AiLevelUpBuildingAction : AbstractPoolableAdventureAction, IReinitializable<ITeamState, IMapEntity>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private PriorityBudget _budget;

    private ITeamState _team;
    private IMapEntity _mapEntity;

    public override bool CanExecute
    {
        get
        {
            // Entities without a level component can never be levelled by this action, so it
            // returns false instead of failing later.
            if (!_mapEntity.TryGetComponent(out ILevelComponent levelComponent))
            {
                return false;
            }

            // The cost checked is the next level's. Example: at level 2 with MaxLevel 3, level 3's
            // definition is checked; at level 3 the next level, 4, exceeds MaxLevel and the action
            // is refused before any budget check.
            int requiredLevel = levelComponent.Level + 1;

            if (requiredLevel > levelComponent.MaxLevel)
            {
                return false;
            }
            
            MapEntityLevelDefinition levelDefinition = levelComponent.GetDefinition(requiredLevel);

            return _budget.CanSpend(_team, levelDefinition.Requirements.Cost, AiBudgetPriority.Level_75) &&
                   _adventureFacade.Commands.CanLevelUpMapEntity(_mapEntity.Id).success;
        }
    }

    public void Reinitialize(ITeamState team, IMapEntity mapEntity)
    {
        _team = team;
        _mapEntity = mapEntity;
    }

    public override Async Execute()
    {
        _adventureFacade.Commands.LevelUpMapEntity(_mapEntity.Id);
        return Async.MakePrecompleted();
    }

    /// <summary>
    /// Only the entity is cleared; _team stays until the next Reinitialize overwrites it.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        _mapEntity = null;
    }
}
