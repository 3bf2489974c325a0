/*
 * Caches a threat-perception modifier for AI decisions, keyed by commander id. Create looks up the
 * commander, and GetModifier returns 1 in three cases: for human-player teams, for commanders with
 * no ModifyThreatPerceptionData entry in their team's registry, and when that entry's scripted
 * condition does not hold. Otherwise it returns the behavior's configured modifier. The key and
 * general invalidation policies are passed straight to the base cache.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

public class ModifyThreatPerceptionDecisionInput : AbstractDecisionInputCache<int, ModifyThreatPerceptionDecisionInput.Data>
{
    public class Data
    {
        public float Modifier;

        public Data(float modifier)
        {
            Modifier = modifier;
        }
    }
    
    [Inject] AdventureDecisionInput _decisionInput;
    [Inject] ICommonAdventureFacade _adventureFacade;
    [Inject] IAiDataRegistry _dataRegistry;
    
    public ModifyThreatPerceptionDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
    {
    }

    protected override Data Create(int commanderId)
    {
        return new Data(GetModifier(_adventureFacade.Commanders.Get(commanderId)));
    }

    private float GetModifier(ICommanderState commander)
    {
        if (_adventureFacade.Teams.Get(commander.TeamId).IsHumanPlayer())
        {
            // Human teams get the default 1 without any registry lookup.
            return 1;
        }
        
        var data = _dataRegistry.GetForTeam<ModifyThreatPerceptionData>(commander.TeamId);
        ModifyThreatPerceptionData relevantData = null;
        // The first entry matching the commander id wins, and any later duplicates are ignored.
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
            return 1;
        }

        if (!IsActivated(relevantData.Behavior.Condition))
        {
            return 1;
        }

        // The value is read when the entry is created and stored in Data.
        return relevantData.Behavior.ThreatPerceptionModifier.Modifier;
    }
    
    private bool IsActivated(AiBehaviorCondition condition)
    {
        // Only the boolean first item of the condition check's result is used.
        return _decisionInput.CheckScriptedCondition(condition).Item1;
    }
}
