/*
 * Declares checks of building prerequisites against a map entity. A single required building or a
 * research type returns a bool, while a full requirements set returns a
 * BuildingRequirementProviderResponse.
 */
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities
{
    public interface IBuildingRequirementValidator
    {
        bool Validate(RequiredBuilding building, int mapEntityId);

        public BuildingRequirementProviderResponse Validate(int mapEntityId, IBuildingRequirements requirements, int teamid);

        bool Validate(ResearchTypes research, int mapEntityId, int teamId);
    }
}
