/*
 * Plain data holder pairing an entity id with its new BuildingState value.
 */
using Fennelia.AtmosphereNS;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnBuildingStateChangedPayload
    {
        public int EntityId;
        public BuildingState NewBuildingState;
    }
}
