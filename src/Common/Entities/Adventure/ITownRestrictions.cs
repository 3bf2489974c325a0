using SongsOfConquest.Common.Gamestate.Commander;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Turns town restrictions on and off one by one, each by its TownRestrictions value.
    /// </summary>
    public interface ITownRestrictions
    {
        /// <summary>
        /// Returns true if the specified restriction is enabled.
        /// </summary>
        bool GetRestriction(TownRestrictions restriction);

        /// <summary>
        /// Sets the specified restriction value.
        /// </summary>
        void SetRestriction(TownRestrictions restriction, bool value);
    }
}
