/*
 * Exposes every story objective as a mutable List of TeamObjective.
 */
using System.Collections.Generic;

#nullable enable

namespace SongsOfConquest.Common.Objectives.Story
{
    public interface IStoryObjectiveProvider
    {
        List<TeamObjective> AllStoryObjectives { get; }
    }
}
