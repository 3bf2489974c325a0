// Stand-in for the telemetry SDK's session, offline: submitted events are kept in a list and states in a table,
// in memory; nothing is sent anywhere.
using System.Collections.Generic;

namespace DSOnline.CSharpIntegration
{
    public class Telemetry
    {
        public delegate void OnUserSpecificConfigurationAvailableDelegate(string userSpecificConfigurationJson);

        private readonly List<KeyValuePair<string, string>> _events = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> _states = new Dictionary<string, string>();
        private bool _released;
        private bool _started;

        public string ProductName { get; private set; }

        public string BuildId { get; private set; }

        public string OnlinePlatformIdentifier { get; private set; }

        public string OnlinePlatformUserID { get; private set; }

        public OnUserSpecificConfigurationAvailableDelegate UserSpecificConfigurationCallback { get; private set; }

        public bool IsValid()
        {
            return !_released;
        }

        public bool IsTerminated()
        {
            return _released;
        }

        public void SetOnUserSpecificConfigurationAvailableCallback(OnUserSpecificConfigurationAvailableDelegate callback)
        {
            UserSpecificConfigurationCallback = callback;
        }

        public void SetOnlinePlatformIdentifier(string identifier)
        {
            OnlinePlatformIdentifier = identifier;
        }

        public void SetOnlinePlatformUserID(string userId)
        {
            OnlinePlatformUserID = userId;
        }

        public bool Start(string productName, string buildId)
        {
            if (_released)
            {
                return false;
            }
            ProductName = productName;
            BuildId = buildId;
            _started = true;
            return true;
        }

        public bool SubmitSerialized(string eventKey, string json)
        {
            if (!_started || _released)
            {
                return false;
            }
            _events.Add(new KeyValuePair<string, string>(eventKey, json));
            return true;
        }

        public bool SetStateSerialized(string stateKey, string json)
        {
            if (!_started || _released)
            {
                return false;
            }
            _states[stateKey] = json;
            return true;
        }

        public void Release()
        {
            _released = true;
        }
    }
}
