/*
 * Wraps one AI decision to build a given blueprint on a given build site, as a pooled action that
 * can be reused. Reinitialize stores the team, site and blueprint id. CanExecute checks whether
 * the action is affordable and allowed. Execute issues the build command and returns an
 * already-completed Async, so the command is never awaited.
 */
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Decision;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Zenject;

public class AiBuildOnBuildSiteAction : AbstractPoolableAdventureAction, IReinitializable<ITeamState, IMapEntity, ushort>
{
    private ITeamState _team;
    private IMapEntity _buildSite;
    private ushort _buildingBlueprintId;
    
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private PriorityBudget _budget;

    public void Reinitialize(ITeamState team, IMapEntity buildSite, ushort buildingBlueprintId)
    {
        _team = team;
        _buildSite = buildSite;
        _buildingBlueprintId = buildingBlueprintId;
    }

    public override bool CanExecute
    {
        get
        {
            // The cost comes from the building component's static data, which is created again
            // from the blueprint each time CanExecute is read.
            IsBuildingComponentStaticData buildingComponentStaticData =
                (IsBuildingComponentStaticData)_adventureFacade.MapEntities.GetBlueprint(_buildingBlueprintId).GetComponentBlueprint<IsBuildingComponent>().CreateStaticData();
            
            // The budget check runs first and the command-side check second, and both must pass.
            // The same Level_75 priority is used by every budgeted action here.
            return _budget.CanSpend(_team, buildingComponentStaticData.Requirements.Cost, AiBudgetPriority.Level_75) &&
                   _adventureFacade.Commands.CanBuildOnBuildSite(_buildSite.Id, _buildingBlueprintId).success;
        }
    }

    public override Async Execute()
    {
        _adventureFacade.Commands.BuildOnBuildSite(_buildSite.Id, _buildingBlueprintId);
        return Async.MakePrecompleted();
    }

    /// <summary>
    /// Only the site and blueprint id are cleared after the base reset; _team keeps its value until
    /// the next Reinitialize overwrites it.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        _buildSite = null;
        _buildingBlueprintId = 0;
    }
}
