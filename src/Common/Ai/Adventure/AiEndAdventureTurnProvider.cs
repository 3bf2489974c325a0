/*
 * Each request yields exactly one end-of-turn option, taken from the shared AI pool and bound to
 * the given team.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
	/// <summary>
	/// Provides the end turn option <see cref="EndAdventureTurnOption"/>.
	/// </summary>
	public class AiEndAdventureTurnProvider : IAiOptionProvider<ITeamState>
	{
		[Inject]
		private readonly IAiPool _aiPool;
		
		public Fennelia.Utilities.Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
		{
			var option = _aiPool.Option.Take<EndAdventureTurnOption>();
			option.Reinitialize(team);
			// The option is ready at once, so it is wrapped as an already completed result holding
			// a one-element array.
			return Fennelia.Utilities.Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(new [] { option });
		}
	}
}
