/*
 * Runs the shared async reasoner over team state for AI-controlled teams, using the options from
 * the providers bound under the team id.
 */
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Performs AI decision making for AI controlled teams
    /// </summary>
    public class AiTeamReasoner : AsyncReasoner<ITeamState>
    {
        /// <summary>
        /// Zenject fills this after construction.
        /// </summary>
        [Inject(Id = "ai_team_providers")]
        protected override IList<IAiOptionProvider<ITeamState>> Providers { get; }

        public AiTeamReasoner(IAsyncTaskProcessor taskProcessor)
            : base(taskProcessor)
        {
        }
    }
}
