/*
 * Caches, for each commander id, the troops in that commander's army, taken straight from
 * AdventureFacade.Troops.GetForCommander. Data wraps that sequence as CurrentArmy, and nothing
 * else is computed.
 */
using System.Collections.Generic;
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
    public class CommanderTroopsDecisionInput : AbstractDecisionInputCache<int, CommanderTroopsDecisionInput.Data>
    {
        public class Data
        {
            public readonly IEnumerable<ITroopState> CurrentArmy;

            public Data(IEnumerable<ITroopState> currentArmy)
            {
                CurrentArmy = currentArmy;
            }
        }

        public CommanderTroopsDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create(int commanderId)
        {
            // Only the commander's troops are read, so no team or economy state goes into this
            // result.
            return new Data
            (
                AdventureFacade.Troops.GetForCommander(commanderId)
            );
        }
    }
}
