/*
 * Stores story objectives in the list held by IStoryObjectiveProvider and raises a callback after
 * each change. Objectives are matched by team id plus objective identifier. Rebuild has nothing to
 * rebuild, because all state lives in the provider's list. Add, Remove and Update are called by
 * the story objective command's executor once the validator has checked existence through Has.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Objectives.Story
{
    public class StoryObjectiveManager : IObjectiveProvider, IStoryObjectiveManager
    {
        private readonly IStoryObjectiveProvider _provider;

        public Action<TeamObjective, bool> OnObjectiveAdded { get; set; }
        public Action<TeamObjective> OnObjectiveUpdated { get; set; }
        public Action<TeamObjective, bool> OnObjectiveRemoved { get; set; }

        public StoryObjectiveManager(IStoryObjectiveProvider provider)
        {
            _provider = provider;
        }

        public void Rebuild()
        {
        }

        public IEnumerable<Objective> GetAllForTeam(int teamId)
        {
            // Filters the shared list by team and strips the team wrapper, keeping the list's
            // order.
            return _provider.AllStoryObjectives.Where(x => x.teamId == teamId).Select(x => x.objective);
        }

        public void Add(TeamObjective teamObjective)
        {
            _provider.AllStoryObjectives.Add(teamObjective);
            // Appends without checking for a match. Duplicate prevention comes from the
            // validator's Has check before a command reaches this point.
            OnObjectiveAdded?.Invoke(teamObjective, teamObjective.objective.showEffects);
        }

        public void Remove(TeamObjective teamObjective)
        {
            // Removes every entry with the same team and identifier. The callback fires only if at
            // least one entry was removed, and it receives the objective that was passed in, not
            // the stored one.
            if (_provider.AllStoryObjectives.RemoveAll(x => x.teamId == teamObjective.teamId &&
                                                            x.objective.identifier == teamObjective.objective.identifier) > 0)
            {
                OnObjectiveRemoved?.Invoke(teamObjective, teamObjective.objective.showEffects);
            }
        }

        public void Update(TeamObjective teamObjective)
        {
            int index = _provider.AllStoryObjectives.FindIndex(x => x.teamId == teamObjective.teamId &&
                                                                    x.objective.identifier == teamObjective.objective.identifier);
            // Replaces the whole stored entry at its existing position, so the list order stays
            // the same.
            _provider.AllStoryObjectives[index] = teamObjective;

            OnObjectiveUpdated?.Invoke(teamObjective);
        }

        public bool Has(TeamObjective teamObjective)
        {
            // Uses the same team-plus-identifier match as Remove and Update.
            return _provider.AllStoryObjectives.Any(x => x.teamId == teamObjective.teamId &&
                                                         x.objective.identifier == teamObjective.objective.identifier);
        }
    }
}
