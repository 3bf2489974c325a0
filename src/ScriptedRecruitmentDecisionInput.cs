/*
 * Decides whether an AI commander should keep troops given to it. It finds the commander's
 * KeepGivenTroopsData in its team's registry and tests that entry's scripted condition. Data has
 * no fields, so Create only produces empty entries. ShouldKeepGivenTroops works it out again on
 * every call rather than reading a cached value.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

public class ScriptedRecruitmentDecisionInput : AbstractDecisionInputCache<int, ScriptedRecruitmentDecisionInput.Data>
{
    public class Data
    {
        public Data()
        {
        }
    }
    
    [Inject] AdventureDecisionInput _decisionInput;
    [Inject] IAiDataRegistry _dataRegistry;
   
    public ScriptedRecruitmentDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
    {
    }

    protected override Data Create(int commanderId)
    {
        return new Data();
    }

    public bool ShouldKeepGivenTroops(ICommanderState commander)
    {
        var data = _dataRegistry.GetForTeam<KeepGivenTroopsData>(commander.TeamId);
        KeepGivenTroopsData relevantData = null;
        // The first entry whose CommanderId matches is used, and later duplicates are ignored.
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
            // A commander with no entry never keeps given troops.
            return false;
        }

        return IsActivated(relevantData.Behavior.Condition);
    }
    
    private bool IsActivated(AiBehaviorCondition condition)
    {
        // Only the first, boolean item of the condition result counts.
        return _decisionInput.CheckScriptedCondition(condition).Item1;
    }
}
