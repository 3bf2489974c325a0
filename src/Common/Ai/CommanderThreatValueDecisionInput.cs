/*
 * Computes, per commander id, a single threat value from the commander's state and the troops the
 * facade lists for that commander. The formula is left to the threat level utility, and the threat
 * level input reads this value for both commanders of a pair.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderThreatValueDecisionInput :
        AbstractDecisionInputCache<int, CommanderThreatValueDecisionInput.Data>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IThreatLevelUtility _threatLevelUtility;

        public CommanderThreatValueDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create(int commanderId)
        {
            ICommanderState commander = _adventureFacade.Commanders.Get(commanderId);
            var troops = _adventureFacade.Troops.GetForCommander(commanderId);
            return new Data(_threatLevelUtility.GetThreatValue(commander, troops));
        }

        public class Data
        {
            /// <summary>
            /// The threat level input reads this value before applying any perception modifier.
            /// </summary>
            public readonly float ThreatValue;
            public Data(float threatValue)
            {
                ThreatValue = threatValue;
            }
        }
    }
}
