/*
 * Research queries by ResearchTypes: the definition, details from a type or from a live state, the
 * researches a building offers, and a type's stack and tier.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.GameActions;

namespace SongsOfConquest.Common.Research
{
    public interface IResearchLookup
    {
        IResearchDefinition GetDefinition(ResearchTypes type);
        ResearchDetails GetDetails(IResearchState state);
        ResearchDetails GetDetails(ResearchTypes type);
        List<ResearchTypes> GetResearchForBuilding(AdventureMapEntities building);
        ResearchStack GetStack(ResearchTypes type);
        int GetTier(ResearchTypes type);
    }
}
