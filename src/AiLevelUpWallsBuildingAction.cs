/*
 * Pooled AI action that raises the walls level of a map entity by one. CanExecute reads the
 * IWallsComponent and refuses when there is none or when the next level would pass MaxLevel. It
 * then needs the next level's cost to fit the budget at Level_75 and CanLevelUpMapEntityWalls to
 * succeed. Execute sends LevelUpMapEntityWalls and returns a precompleted Async.
 */
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Decision;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

public class AiLevelUpWallsBuildingAction : AbstractPoolableAdventureAction, IReinitializable<ITeamState, IMapEntity>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private PriorityBudget _budget;

    private ITeamState _team;
    private IMapEntity _mapEntity;

    public override bool CanExecute
    {
        get
        {
            // The local is named levelComponent but holds the IWallsComponent; the walls level,
            // MaxLevel and definitions all come from it.
            if (!_mapEntity.TryGetComponent(out IWallsComponent levelComponent))
            {
                return false;
            }
            
            // Example: walls at level 0 with MaxLevel 2 check level 1's cost; at level 2 the
            // request is refused without touching the budget.
            int requiredLevel = levelComponent.Level + 1;

            if (requiredLevel > levelComponent.MaxLevel)
            {
                return false;
            }
            
            MapEntityLevelDefinition levelDefinition = levelComponent.GetDefinition(requiredLevel);

            return _budget.CanSpend(_team, levelDefinition.Requirements.Cost, AiBudgetPriority.Level_75) &&
                   _adventureFacade.Commands.CanLevelUpMapEntityWalls(_mapEntity.Id).success;
        }
    }

    public void Reinitialize(ITeamState team, IMapEntity mapEntity)
    {
        _team = team;
        _mapEntity = mapEntity;
    }

    public override Async Execute()
    {
        _adventureFacade.Commands.LevelUpMapEntityWalls(_mapEntity.Id);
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
