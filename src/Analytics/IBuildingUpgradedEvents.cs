/*
 * Records a building upgrade by building name string and integer level.
 */
namespace Analytics
{
    public interface IBuildingUpgradedEvents
    {
        void RegisterBuildingUpgraded(string building, int level);
    }
}
