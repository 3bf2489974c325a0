using Fennelia.AtmosphereNS;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Adventure.Events
{
    public class OnRoundDataUpdated
    {
        /// <summary>
        /// Round data mappings that changed in this update.
        /// </summary>
        public UpdateRoundDataMapping[] Mappings;
    }
}
