/*
 * Records placement of a building, passed as an adventure map entity.
 */
namespace Analytics
{
    using SongsOfConquest;

    public interface IBuildingPlacedEvents
    {
        void RegisterBuildingPlaced(AdventureMapEntities building);
    }
}
