using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Reasons about which level-up choice a commander takes, using the providers bound under the
    /// level-up id.
    /// </summary>
    public class AiCommanderLevelUpReasoner : AsyncReasoner<LevelUpContext>
    {
        /// <summary>
        /// Providers come from the container binding with this exact id; renaming either side
        /// leaves the list unbound.
        /// </summary>
        [Inject(Id = "ai_commander_level_up_providers")]
        protected override IList<IAiOptionProvider<LevelUpContext>> Providers { get; }

        /// <summary>
        /// Do not recycle the pools until all levelups are completed
        /// (in case there are multiple levelups) 
        /// </summary>
        public override bool RecyclePools => false;

        public AiCommanderLevelUpReasoner(IAsyncTaskProcessor taskProcessor)
            : base(taskProcessor)
        {
        }
    }
}
