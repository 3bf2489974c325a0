using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Skills;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
	/// <summary>
	/// Provides level up options for a commander after they have the required XP.
	/// </summary>
	public class AiCommanderLevelUpProvider : IAiOptionProvider<LevelUpContext>
	{
		[Inject]
		private IAiFactoryCollection _aiFactory;

		public Fennelia.Utilities.Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(LevelUpContext context)
		{
			// Build the list of options
			var options = new List<CommanderChooseSkillOption>();
			// One option per offered skill; an empty skill list gives an empty, still completed
			// result.
			foreach (var skillReference in context.SkillReferences)
			{
				// The cast yields null if the factory returns another type, which would make the
				// next call throw.
				var option = _aiFactory.Option.Create<CommanderChooseSkillOption>() as CommanderChooseSkillOption;
				option.Reinitialize(context.Commander, skillReference);
				options.Add(option);
			}

			// Return
			return Fennelia.Utilities.Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(options);
		}
	}
}
