/*
 * Base for adventure-map AI options that builds each consideration from a pooled Consideration
 * object. Both Consider and ConsiderAsync take one from the pool and hand it the scoring function,
 * either a direct one or an IEnumerator form that reports through an Action<UtilityCalculation>.
 * They also set its debug name to the description.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SongsOfConquest.Common.Ai.Options;
using Fennelia.UtilityAI;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public abstract class PoolableAdventureOption : PoolableOption<AdventureDecisionInput>
	{
		public override IAiConsideration Consider(string description, Func<AdventureDecisionInput, UtilityCalculation> func = null)
		{
			var consideration = Take<Consideration>();
			consideration.Reinitialize(func);
			consideration.DebugName = description;
			return consideration;
		}
		
		public override IAiConsideration ConsiderAsync(string description, Func<AdventureDecisionInput, Action<UtilityCalculation>, IEnumerator> func)
		{
			var consideration = Take<Consideration>();
			consideration.Reinitialize(func);
			consideration.DebugName = description;
			return consideration;
		}
	}
}
