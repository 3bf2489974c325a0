/*
 * Exposes, through the Reasoner override, the commander reasoner injected under the id
 * ai_commander_reasoner.
 */
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class CommanderReasoningAction : AbstractReasoningAction<ICommanderState>
    {
        protected override IAiReasoner<ICommanderState> Reasoner => _reasoner;
        
        [Inject(Id = "ai_commander_reasoner")]
        private IAiReasoner<ICommanderState> _reasoner;
    }
}
