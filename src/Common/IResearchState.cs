/*
 * One research entry, which can also own bacterias.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;

namespace SongsOfConquest.Common
{
    public interface IResearchState : IBacteriaOwner
    {
        /// <summary>
        /// Type and Scope are read-only; owner, required map entity, required map entity id and
        /// enabled flag can be set.
        /// </summary>
        ResearchTypes Type { get; }
        int OwnerId { get; set; }
        AdventureMapEntities RequiredMapEntity { get; set; }
        int RequiredMapEntityId { get; set; }
        ResearchScope Scope { get; }
        bool IsEnabled { get; set; }
    }
}
