/*
 * Presents the research states held by a provider as team-scoped queries, and fetches static
 * definitions from a lookup. Each state belongs to an owner team and is either Global or Local,
 * where Local research applies only to the map entity named by RequiredMapEntityId. Add and Remove
 * change the provider's list directly and then fire the matching callback with owner and type, and
 * All hands back the provider's own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Research;

namespace SongsOfConquest.Common
{
    public class ResearchFacade : IResearchFacade
    {
        protected IResearchLookup _lookup;
        protected IResearchProvider _provider;

        public ResearchFacade(IResearchLookup lookup, IResearchProvider provider)
        {
            _lookup = lookup;
            _provider = provider;
        }

        /// <summary>
        /// Plain settable properties, so assigning replaces any earlier handler; combine with += to
        /// keep several.
        /// </summary>
        public Action<int, ResearchTypes> OnResearchAdded { get; set; }
        public Action<int, ResearchTypes> OnResearchRemoved { get; set; }
        public int Count => _provider.ResearchStates.Count;
        public IReadOnlyList<IResearchState> All => _provider.ResearchStates;

        /// <summary>
        /// Linear scan; returns the first state with this id, or null when none matches.
        /// </summary>
        public IResearchState Get(int id)
        {
            return _provider.ResearchStates.FirstOrDefault(x => x.Id == id);
        }

        public void Add(IResearchState state)
        {
            _provider.ResearchStates.Add(state);

            OnResearchAdded?.Invoke(state.OwnerId, state.Type);
        }

        /// <summary>
        /// The id must match a stored state. Owner and type are read before removal so the callback
        /// still gets them.
        /// </summary>
        public void Remove(int id)
        {
            var state = Get(id);
            var ownerId = state.OwnerId;
            var type = state.Type;

            _provider.ResearchStates.Remove(state);

            OnResearchRemoved?.Invoke(ownerId, type);
        }

        /// <summary>
        /// The enabled test reduces to IsEnabled or includeDisabled: by default only enabled states
        /// pass, and with includeDisabled every state of the team passes.
        /// </summary>
        public IResearchState[] GetAllForTeam(int teamId, bool includeDisabled = false)
        {
            return _provider.ResearchStates
                .Where(state => state.OwnerId == teamId && (state.IsEnabled || (includeDisabled && !state.IsEnabled))).ToArray();
        }

        public IResearchDefinition GetDataFor(ResearchTypes type)
        {
            return _lookup.GetDefinition(type);
        }

        public IResearchState[] GetGlobal(int teamId, bool includeDisabled = false)
        {
            return _provider.ResearchStates
                .Where(state => state.OwnerId == teamId && state.Scope == ResearchScope.Global && (state.IsEnabled || (includeDisabled && !state.IsEnabled)))
                .ToArray();
        }

        public IResearchState[] GetLocal(int teamId, int mapEntityId, bool includeDisabled = false)
        {
            return _provider.ResearchStates.Where(state =>
                state.OwnerId == teamId && state.Scope == ResearchScope.Local && state.RequiredMapEntityId == mapEntityId && (state.IsEnabled || (includeDisabled && !state.IsEnabled)))
                .ToArray();
        }

        public IResearchState[] GetGlobalAndLocal(int teamId, int mapEntityId, bool includeDisabled = false)
        {
            // Global states come first, then Local ones for the given map entity.
            var allResearch = new List<IResearchState>(GetGlobal(teamId, includeDisabled));

            allResearch.AddRange(GetLocal(teamId, mapEntityId, includeDisabled));

            return allResearch.ToArray();
        }

        public bool HasGlobalResearch(ResearchTypes type, int teamId, bool includeDisabled = false)
        {
            return _provider.ResearchStates.Any(state => (includeDisabled || state.IsEnabled) && state.OwnerId == teamId && state.Type == type && state.Scope == ResearchScope.Global);
        }

        /// <summary>
        /// Uses the default includeDisabled of false, so only enabled research counts; an empty
        /// types array returns true.
        /// </summary>
        public bool HasGlobalResearch(ResearchTypes[] types, int teamId)
        {
            return types.All(x => HasGlobalResearch(x, teamId));
        }

        /// <summary>
        /// Global research satisfies the check for any map entity; otherwise a Local state tied to
        /// mapEntityId is needed.
        /// </summary>
        public bool HasResearch(ResearchTypes type, int teamId, int mapEntityId, bool includeDisabled = false)
        {
            if (HasGlobalResearch(type, teamId, includeDisabled))
            {
                return true;
            }

            return _provider.ResearchStates.Any(state => (includeDisabled || state.IsEnabled) && state.OwnerId == teamId && state.RequiredMapEntityId == mapEntityId && state.Type == type && state.Scope == ResearchScope.Local);
        }

        public bool HasResearch(ResearchTypes[] types, int teamId, int mapEntityId, bool includeDisabled = false)
        {
            return types.All(x => HasResearch(x, teamId, mapEntityId, includeDisabled));
        }
    }
}
