/*
 * Stores research states by id and answers queries by team, by map entity, by scope and by
 * research type. Add and Remove change the store and have matching callbacks carrying an int and
 * the ResearchTypes.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IResearchFacade
    {
        Action<int, ResearchTypes> OnResearchAdded { get; set; }
        Action<int, ResearchTypes> OnResearchRemoved { get; set; }

        int Count { get; }
        IReadOnlyList<IResearchState> All { get; }

        /// <summary>
        /// Get and Remove both take the research state's int id.
        /// </summary>
        IResearchState Get(int id);
        
        void Add(IResearchState state);
        void Remove(int id);

        /// <summary>
        /// In each query with includeDisabled, disabled research is left out unless the caller
        /// passes true.
        /// </summary>
        IResearchState[] GetAllForTeam(int teamId, bool includeDisabled = false);
        IResearchState[] GetGlobal(int teamId, bool includeDisabled = false);
        IResearchState[] GetLocal(int teamId, int mapEntityId, bool includeDisabled = false);
        /// <summary>
        /// GetGlobalAndLocal combines the global set with the set local to the given map entity.
        /// </summary>
        IResearchState[] GetGlobalAndLocal(int teamId, int mapEntityId, bool includeDisabled = false);

        bool HasGlobalResearch(ResearchTypes type, int teamId, bool includeDisabled = false);
        /// <summary>
        /// This array overload has no includeDisabled parameter, unlike the single-type overload
        /// above.
        /// </summary>
        bool HasGlobalResearch(ResearchTypes[] types, int teamId);
        bool HasResearch(ResearchTypes[] types, int teamId, int mapEntityId, bool includeDisabled = false);
        bool HasResearch(ResearchTypes type, int teamId, int mapEntityId, bool includeDisabled = false);
    }
}
