/*
 * Runs the shared async reasoner over team state for scripted teams, using the provider list bound
 * under the scripted team id.
 */
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Performs AI decision making for scripted teams
    /// </summary>
    public class AiScriptedReasoner : AsyncReasoner<ITeamState>
    {
        /// <summary>
        /// Zenject fills this after the constructor runs.
        /// </summary>
        [Inject(Id = "ai_scripted_team_providers")]
        protected override IList<IAiOptionProvider<ITeamState>> Providers { get; }

        public AiScriptedReasoner(IAsyncTaskProcessor taskProcessor)
            : base(taskProcessor)
        {
        }
    }
}
