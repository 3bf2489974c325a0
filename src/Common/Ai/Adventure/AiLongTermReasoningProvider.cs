/*
 * Hands the team decision step a single long-term reasoning option on every call. One pooled
 * LongTermReasoningOption is taken, rebound to the given team state, and returned as an already
 * completed result.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Options;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure {
    public class AiLongTermReasoningProvider : IAiOptionProvider<ITeamState>
    {
        [Inject]
        IAiPool _aiPool;

        List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState context) {
            // Emptied first so that options from an earlier call are not returned again.
            _options.Clear();

            var longTermReasoningOption = _aiPool.Option.Take<LongTermReasoningOption>();
            longTermReasoningOption.Reinitialize(context);
            _options.Add(longTermReasoningOption);

            return Async.MakePrecompleted<IEnumerable<IAiOption<IDecisionInput>>>(_options);
        }
    }
}
