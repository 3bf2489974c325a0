/*
 * Plain data holder wrapping one array of UpdateRoundDataMapping entries.
 */
using Fennelia.AtmosphereNS;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnRoundDataUpdated
    {
        public UpdateRoundDataMapping[] Mappings;
    }
}
