/*
 * Creates a research state for a team, tied to a required map entity type and that entity's id.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server
{
    public interface IServerResearchFacade : IResearchFacade
    {
        IResearchState Create(ResearchTypes type, int teamId, AdventureMapEntities requiredMapEntity, int requiredMapEntityId);
    }
}
