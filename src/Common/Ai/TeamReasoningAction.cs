/*
 * Team reasoning action: the team state is the context and the reasoner is injected by the team
 * id.
 */
#nullable enable
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class TeamReasoningAction : AbstractReasoningAction<ITeamState>
    {
        [Inject(Id = "ai_team_reasoner")] private IAiReasoner<ITeamState> _reasoner = null!;

        protected override IAiReasoner<ITeamState> Reasoner => _reasoner;
    }
}
