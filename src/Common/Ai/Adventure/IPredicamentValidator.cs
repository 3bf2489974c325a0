/*
 * Checks a predicament against a team's state, returning a bool result.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
    using SongsOfConquest.Adventure.Map;
    using SongsOfConquest.Common.Gamestate;
    using UnityEngine;

    public interface IPredicamentValidator
    {
        bool Validate(IPredicament predicament, ITeamState team);
    }
}
