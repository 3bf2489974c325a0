/*
 * Sets up the asynchronous reasoner that scores options for one battle troop, taking its option
 * providers from the Zenject list bound under "ai_battle_troop_providers".
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle {
    public class AiBattleTroopReasoner : AsyncReasoner<IBattleTroopState> {
        [Inject(Id = "ai_battle_troop_providers")]
        protected override IList<IAiOptionProvider<IBattleTroopState>> Providers { get; }

        public AiBattleTroopReasoner(IAsyncTaskProcessor taskProcessor) : base(taskProcessor) { }
    }
}
