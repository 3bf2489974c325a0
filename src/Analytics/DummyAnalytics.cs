/*
 * Implements IAnalytics without recording anything. Every state and event call reports success,
 * isStarted is always false and the reported ids read N/A. The constructor logs a warning, so the
 * message appears once per instance created.
 */
using System;
using UnityEngine;
using Zenject;

namespace Analytics
{
    /// <summary>
    /// Dummy analytics stream that displays a warning when it is created
    /// </summary>
    public class DummyAnalytics : IAnalytics
    {
        public DummyAnalytics()
        {
            Debug.LogWarning("No proper analytics implementation installed for this platform.");
        }
        
        public Action OnAnalyticsStarted { get; set; }
        
        /// <summary>
        /// Because this is always false, ApplicationAnalyticsManager never submits its start event
        /// with this implementation.
        /// </summary>
        public bool isStarted
        {
            get { return false; }
        }
        
        public bool enableLogs { get; set; }

        public bool SetState(string stateKey, string json)
        {
            // Returns true although nothing is stored, so callers that check the result treat the
            // data as accepted.
            return true;
        }

        public bool SetState(AnalyticsState obj)
        {
            return true;
        }

        public bool SubmitEvent(string eventKey, string json)
        {
            return true;
        }

        public bool SubmitEvent(AnalyticsEvent obj)
        {
            return true;
        }

        public string GetReportedId()
        {
            return "N/A";
        }

        public string GetReportedPlatform()
        {
            return "N/A";
        }

        public string GetReportedBuildId()
        {
            return "N/A";
        }
    }
}
