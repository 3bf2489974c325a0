/*
 * Pooled AI action that buys one research type for a team at a map entity. Reinitialize stores the
 * entity, research type and team. CanExecute looks up the research definition to get its cost and
 * asks both the shared priority budget and the command layer. Execute sends BuyResearch and
 * returns a precompleted Async.
 */
using SongsOfConquest;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Decision;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using SongsOfConquest.Common.Research;
using Zenject;

public class AiBuyResearchAction : AbstractPoolableAdventureAction, IReinitializable<IMapEntity, ResearchTypes, ITeamState>
{
    [Inject] private ICommonAdventureFacade _adventureFacade;
    [Inject] private IResearchLookup _researchLookup;
    [Inject] private PriorityBudget _budget;

    private ResearchTypes _researchType;
    private ITeamState _team;
    private IMapEntity _mapEntity;

    public void Reinitialize(IMapEntity mapEntity, ResearchTypes type, ITeamState team)
    {
        _mapEntity = mapEntity;
        _researchType = type;
        _team = team;
    }

    public override bool CanExecute
    {
        get
        {
            // The definition is looked up by type on every read, and only its Requirements.Cost is
            // used here.
            IResearchDefinition researchDefinition = _researchLookup.GetDefinition(_researchType);
            
            // Needs both the budget for the research cost, checked with the shared Level_75 priority,
            // and a successful CanBuyResearch.
            return _budget.CanSpend(_team, researchDefinition.Requirements.Cost, AiBudgetPriority.Level_75) &&
                   _adventureFacade.Commands.CanBuyResearch(_mapEntity.Id, _researchType, _team.Id).success;
        }
    }

    public override Async Execute()
    {
        _adventureFacade.Commands.BuyResearch(_mapEntity.Id, _researchType, _team.Id);
        
        return Async.MakePrecompleted();
    }
    
    /// <summary>
    /// All three fields are cleared, with the research type going back to its enum default.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        _mapEntity = null;
        _researchType = default;
        _team = null;
    }
}
