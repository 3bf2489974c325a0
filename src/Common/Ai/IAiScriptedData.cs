/*
 * Scripted AI data exposes a team state.
 */
namespace SongsOfConquest.Common.Ai
{
    using global::SongsOfConquest.Common.Gamestate;

    public interface IAiScriptedData
    {
        ITeamState Team { get;  }
    }
}
