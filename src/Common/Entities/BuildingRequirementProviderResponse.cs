/*
 * Lists the results of a building requirement check; Success is 0 and so is the default.
 */
namespace SongsOfConquest.Common.Entities
{
    public enum BuildingRequirementProviderResponse
    {
        Success,
        CantAfford,
        MissingResearch,
        MissingBuilding,
        LevelToLow,
    }
}
