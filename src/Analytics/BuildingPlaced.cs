/*
 * Submits one building_placed analytics event per RegisterBuildingPlaced call. The building is
 * recorded as the ToString text of the AdventureMapEntities value it receives.
 */
using System;
using SongsOfConquest;

namespace Analytics
{
    /// <summary>
    /// Fires when a player builds something in one of their cities
    /// </summary>
    [Serializable]
    [AnalyticsComment("Fires when a player builds something in one of their cities")]
    public class BuildingPlacedEvent : AnalyticsEvent
    {
        public override string key { get { return "building_placed"; } }
        
        [AnalyticsComment("The name of the building that has been built")]
        public string building_id;
    }

    public class BuildingPlacedAnalyticsManager : IBuildingPlacedEvents
    {
        private readonly IAnalytics _analytics;

        public BuildingPlacedAnalyticsManager(IAnalytics analytics)
        {
            _analytics = analytics;
        }

        public void RegisterBuildingPlaced(AdventureMapEntities building)
        {
            var e = new BuildingPlacedEvent
            {
                building_id = building.ToString()
            };

            // Each call submits immediately, with no batching or de-duplication.
            _analytics.SubmitEvent(e);
        }
    }
}
