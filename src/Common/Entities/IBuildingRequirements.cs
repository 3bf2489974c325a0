/*
 * Declares a building's prerequisites: a cost, required research, required buildings and a
 * required level.
 */
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Entities
{
    public interface IBuildingRequirements
    {
        Cost Cost { get; }

        ResearchTypes[] RequiredResearch { get; }

        RequiredBuilding[] RequiredBuildings { get; }

        int RequiredLevel { get; }
    }
}
