/*
 * Filters a provider's research states down to the enabled ones owned by one team, either global
 * scope only or global plus local research tied to one map entity id.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Research;

namespace SongsOfConquest.Common
{
	public static class ResearchProviderExtensions
	{
		public static IEnumerable<IResearchState> GetTeamWideResearch(this IResearchProvider provider, int teamId)
		{
			return provider.ResearchStates.Where(x => x.IsEnabled && x.OwnerId == teamId && x.Scope == ResearchScope.Global);
		}

		public static IEnumerable<IResearchState> GetTeamWideAndMapEntityResearch(this IResearchProvider provider, int teamId, int entityId)
		{
			// Global entries come first and local ones follow; the list is built eagerly, while
			// GetTeamWideResearch returns a lazy query.
			var list = new List<IResearchState>(provider.GetTeamWideResearch(teamId));
			list.AddRange(provider.ResearchStates.Where(x => x.IsEnabled && x.OwnerId == teamId && x.Scope == ResearchScope.Local && x.RequiredMapEntityId == entityId));
			return list;
		}
	}
}
