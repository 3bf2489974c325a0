/*
 * Supplies the research state list and issues ids through IUniqueIdProvider.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IResearchProvider : IUniqueIdProvider
    {
        List<IResearchState> ResearchStates { get; }
    }
}
