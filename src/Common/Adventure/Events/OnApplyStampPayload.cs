/*
 * Plain data holder wrapping a single array of CartographyValueUpdate entries, null until
 * assigned.
 */
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Adventure.Events
{
    public class OnApplyStampPayload
    {
        public CartographyValueUpdate[] ValueUpdates;
    }
}
