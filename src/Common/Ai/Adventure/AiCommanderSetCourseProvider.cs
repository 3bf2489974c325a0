/*
 * Implements the option provider interface for a single commander's state, while the providers
 * beside it work per team.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public class AiCommanderSetCourseProvider : IAiOptionProvider<ICommanderState>
	{
		public Fennelia.Utilities.Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ICommanderState commander)
		{
			return null;
		}
	}
}
