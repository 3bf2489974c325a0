/*
 * Defines the map-editor start event, which records only the client's general experience as a
 * ClientExperience name.
 */
namespace Analytics.Events
{
    using System;
    using Fennelia.Analytics;

    [Serializable]
    [LavaAnalyticsComment("This event is fired when the map editor is started")]
    public class MapEditorStartedEvent : LavaAnalyticsEvent
    {
        public override string key => "map_editor_started";
        
        [LavaAnalyticsComment("The general experience of the client"), LavaAnalyticsInfo(typeof(ClientExperience))]
        public string client_experience;
    }
}
