/*
 * Battle troop reasoning action: the troop state is the context and the reasoner is injected by
 * the battle troop id.
 */
#nullable enable
using SongsOfConquest.Common.Battle;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class BattleTroopReasoningAction : AbstractReasoningAction<IBattleTroopState>
    {
        [Inject(Id = "ai_battle_troop_reasoner")] private IAiReasoner<IBattleTroopState> _reasoner = null!;

        protected override IAiReasoner<IBattleTroopState> Reasoner => _reasoner;
    }
}
