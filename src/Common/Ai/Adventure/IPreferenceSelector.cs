/*
 * Tries to choose new AI selector entries for a team and game phase, with or without an explicit
 * scheme, returning a success bool with the entries as an out value.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
    using SongsOfConquest.Common.Ai.Adventure.Calculator;
    using SongsOfConquest.Common.Gamestate;

    public interface IPreferenceSelector
    {
        
        bool TrySelectNewPreferences(ITeamState teamState, IAiScheme scheme, AiGamePhase phase, out AiSelectorState.Entry[] entries);
        
        bool TrySelectNewPreferences(ITeamState teamState, AiGamePhase phase, out AiSelectorState.Entry[] entries);
        
    }
}
