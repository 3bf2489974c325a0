/*
 * Caches, for each commander id, that commander's revive cost and the number of alive and dead
 * commanders on its team. The key is a single commander, but the counts cover everyone GetForTeam
 * returns for its team.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderDecisionInput : AbstractDecisionInputCache<int, CommanderDecisionInput.Data>
    {
        public class Data
        {
            public readonly int NumberOfAliveCommanders;
            public readonly int NumberOfDeadCommanders;
            public readonly Cost ReviveCost;

            public Data(Cost reviveCost, int numberOfAliveCommanders, int numberOfDeadCommanders)
            {
                ReviveCost = reviveCost;
                NumberOfAliveCommanders = numberOfAliveCommanders;
                NumberOfDeadCommanders = numberOfDeadCommanders;
            }
        }

        public CommanderDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create(int commanderId)
        {
            ICommanderState commanderForCalculator = AdventureFacade.Commanders.Get(commanderId);

            // The commander is looked up first only to find its team id.
            var commanders = AdventureFacade.Commanders.GetForTeam(commanderForCalculator.TeamId, true, false);
            // Example: a team of three commanders with one dead gives 2 alive and 1 dead. The
            // revive cost is always for the key commander, whether it is dead or not.
            return new Data
            (
                AdventureFacade.Commanders.GetReviveCost(commanderForCalculator.Id),
                commanders.Count(x => x.IsAlive),
                commanders.Count(x => !x.IsAlive)
            );
        }
    }
}
