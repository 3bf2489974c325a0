/*
 * Builds, per commander id, a record holding that commander's army value as the adventure facade
 * reports it. The base class calls Create for a key and hands back the resulting Data.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderArmyValueDecisionInput :
        AbstractDecisionInputCache<int, CommanderArmyValueDecisionInput.Data>
    {
        public CommanderArmyValueDecisionInput(
            List<IInvalidationPolicy<int>> keyPolicies,
            List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create(int commanderId)
        {
            ICommanderState commander = AdventureFacade.Commanders.Get(commanderId);
            return new Data(AdventureFacade.Commanders.GetArmyValue(commander.Id));
        }
        public class Data
        {
            public readonly int ArmyValue;
            /// <summary>
            /// The army value is fixed at construction and exposed read-only.
            /// </summary>
            public Data(int armyValue)
            {
                ArmyValue = armyValue;
            }
        }
    }
}
