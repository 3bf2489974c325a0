/*
 * Rates how threatening another commander is to one of ours, keyed by the pair of commander ids.
 * Create takes both threat values from the threat value input. It scales the other commander's
 * value by our commander's threat perception modifier unless the other team is neutral, then lets
 * the threat level utility turn the two numbers into a ThreatLevelPayload.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderThreatLevelDecisionInput :
        AbstractDecisionInputCache<(int myCommanderId, int otherCommanderId), CommanderThreatLevelDecisionInput.Data>
    {
        [Inject]
        private IThreatLevelUtility _threatLevelUtility;
        [Inject] 
        private ModifyThreatPerceptionDecisionInput _modifyThreatPerception;
        [Inject] 
        private CommanderThreatValueDecisionInput _threatValue;

        public CommanderThreatLevelDecisionInput(List<IInvalidationPolicy<(int myCommanderId, int otherCommanderId)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }
        protected override Data Create((int myCommanderId, int otherCommanderId) key)
        {
            ICommanderState myCommander = AdventureFacade.Commanders.Get(key.myCommanderId);
            ICommanderState otherCommander = AdventureFacade.Commanders.Get(key.otherCommanderId);
            
            float myThreat = _threatValue.Get(myCommander.Id).ThreatValue;
            float otherCommanderThreat = _threatValue.Get(otherCommander.Id).ThreatValue;
            
            // Neutral commanders keep their raw threat. For any other team, a threat of 100 with a
            // modifier of 1.2 is compared as 120.
            if (!AdventureFacade.Teams.Get(otherCommander.TeamId).GetIsNeutral())
            {
                float modifier = _modifyThreatPerception.Get(myCommander.Id).Modifier;
                otherCommanderThreat *= modifier;
            }
            
            return new Data(_threatLevelUtility.GetThreatLevel(myThreat, otherCommanderThreat));
        }
        public class Data
        {
            public readonly ThreatLevelPayload Threat;
            public Data(ThreatLevelPayload threat)
            {
                Threat = threat;
            }
        }
    }
}
