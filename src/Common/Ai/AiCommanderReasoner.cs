/*
 * Runs the shared async reasoner over a commander's state, taking its options from the provider
 * list bound under the commander providers id.
 */
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Performs AI decision making for commanders
    /// </summary>
    public class AiCommanderReasoner : AsyncReasoner<ICommanderState>
    {
        /// <summary>
        /// Zenject sets this after the constructor has run, not during it.
        /// </summary>
        [Inject(Id = "ai_commander_providers")]
        protected override IList<IAiOptionProvider<ICommanderState>> Providers { get; }

        public AiCommanderReasoner(IAsyncTaskProcessor taskProcessor)
            : base(taskProcessor)
        {
        }
    }
}
