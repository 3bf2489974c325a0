/*
 * Caches, per commander id, whether that commander stands guard. The answer is true only when its
 * team's registry holds a StandGuardData entry for that commander whose scripted condition holds
 * at the moment Create runs. The result is stored in Data, and the invalidation policies passed to
 * the base class decide when it is dropped.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

public class StandGuardDecisionInput : AbstractDecisionInputCache<int, StandGuardDecisionInput.Data>
{
    public class Data
    {
        public bool IsGuard;

        public Data(bool isGuard)
        {
            IsGuard = isGuard;
        }
    }
    
    [Inject] AdventureDecisionInput _decisionInput;
    [Inject] ICommonAdventureFacade _adventureFacade;
    [Inject] IAiDataRegistry _dataRegistry;
    
    public StandGuardDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
    {
    }

    protected override Data Create(int commanderId)
    {
        return new Data(IsStandingGuard(_adventureFacade.Commanders.Get(commanderId)));
    }

    private bool IsStandingGuard(ICommanderState commander)
    {
        var data = _dataRegistry.GetForTeam<StandGuardData>(commander.TeamId);
        StandGuardData relevantData = null;
        // The first match by CommanderId wins, and any later entries for the same commander are
        // ignored.
        foreach (var d in data)
        {
            if (d.CommanderId == commander.Id)
            {
                relevantData = d;
                break;
            }
        }

        if (relevantData == null)
        {
            // A commander with no entry is never treated as a guard.
            return false;
        }

        return IsActivated(relevantData.Behavior.Condition);
    }
    
    private bool IsActivated(AiBehaviorCondition condition)
    {
        // Only the boolean first item of the returned tuple decides the answer.
        return _decisionInput.CheckScriptedCondition(condition).Item1;
    }
}
