/*
 * Gathers, per commander id, the facts the AI needs to weigh a revive: the revive cost from the
 * adventure facade and how many commanders on the commander's team are alive. Create resolves the
 * commander, queries both, and stores them in Data.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderReviveDecisionInput :
        AbstractDecisionInputCache<int, CommanderReviveDecisionInput.Data>
    {
        [Inject]
        private IBacteriaLookup _bacteriaLookup;
        [Inject]
        private ITroopLookup _troopLookup;

        public CommanderReviveDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create(int commanderId)
        {
            ICommanderState commander = AdventureFacade.Commanders.Get(commanderId);
            var teamCommanders = AdventureFacade.Commanders.GetForTeam(commander.TeamId);
            // The alive count covers the whole team, including the keyed commander when it is
            // alive; a team with no living commanders gives 0.
            return new Data(AdventureFacade.Commanders.GetReviveCost(commander.Id), teamCommanders.Count(x=>x.IsAlive));
        }
        public class Data
        {
            public readonly int NumberOfAliveCommanders;
            public readonly Cost ReviveCost;
            public Data(Cost reviveCost, int numberOfAliveCommanders)
            {
                ReviveCost = reviveCost;
                NumberOfAliveCommanders = numberOfAliveCommanders;
            }
        }
    }
}
