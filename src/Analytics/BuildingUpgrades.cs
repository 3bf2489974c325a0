/*
 * Submits a building_upgraded analytics event with the building name and level passed to
 * RegisterBuildingUpgraded, one event per call.
 */
using SongsOfConquest.Common;

namespace Analytics
{
    /// <summary>
    /// Unlike the other events here it has no AnalyticsComment attribute, so GetCommentFromClass
    /// returns null for it.
    /// </summary>
    public class BuildingUpgradedEvent : AnalyticsEvent
    {
        public override string key => "building_upgraded";
        
        [AnalyticsCommentAttribute("The name of the building that has been upgraded")]
        public string building_id;
        
        [AnalyticsCommentAttribute("The level of the building in question")]
        public int building_level;
    }

    public class BuildingUpgradeAnalyticsManager : IBuildingUpgradedEvents
    {
        private readonly IAnalytics _analytics;

        public BuildingUpgradeAnalyticsManager(IAnalytics analytics)
        {
            _analytics = analytics;
        }

        public void RegisterBuildingUpgraded(string building, int level)
        {
            var e = new BuildingUpgradedEvent
            {
                building_id = building,
                building_level = level
            };

            _analytics.SubmitEvent(e);
        }
    }
}
