/*
 * Adds, removes, updates and checks membership of story objectives, each call taking a
 * TeamObjective.
 */
#nullable enable

namespace SongsOfConquest.Common.Objectives.Story
{
    public interface IStoryObjectiveManager
    {
        void Add(TeamObjective teamObjective);
        void Remove(TeamObjective teamObjective);
        void Update(TeamObjective teamObjective);
        bool Has(TeamObjective teamObjective);
    }
}
