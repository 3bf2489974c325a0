/*
 * Implements IAnalytics on top of a native Telemetry instance. Initialize subscribes to
 * authentication changes and tries to start at once. Startup runs only while the user is logged in
 * and telemetry has not started yet. It steps through the memory pool, HTTP, online platform,
 * instance creation, platform identity and Start in that order, and stops at the first failure so
 * a later authentication change can retry. Once started, state and events are serialized with
 * JsonUtility and sent under their key property; every call returns false until then.
 */
using AOT;
using DSOnline.CSharpIntegration;
using Fennelia.SocialPlatforms;
using SongsOfConquest;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using Zenject;

namespace Analytics {
	using System;

	public class TelemetryAnalytics : IAnalytics, IInitializable, IDisposable {

		private Telemetry _telemetryInstance;

		private readonly ISocialManager _socialManager;

		private readonly IClientSettings _clientSettings;
		private readonly ILog _log;
		private bool _isInitialized;

		/// <summary>
		/// Set just before Start from the values handed to the telemetry instance, so they hold
		/// values even if Start then fails.
		/// </summary>
		private string _reportedId;
		private string _reportedPlatform;
		private string _reportedBuildId;

		public string GetReportedId() {
			return _reportedId;
		}

		public string GetReportedPlatform() {
			return _reportedPlatform;
		}

		public string GetReportedBuildId() {
			return _reportedBuildId;
		}

		public Action OnAnalyticsStarted { get; set; }
		public bool isStarted => _isInitialized;

		/// <summary>
		/// Reads and writes the client debug setting directly, so a change affects the next logged
		/// call at once.
		/// </summary>
		public bool enableLogs {
			get => _clientSettings.Debug.EnableAnalyticsLogs;
			set => _clientSettings.Debug.EnableAnalyticsLogs = value;
		}

		public TelemetryAnalytics(ISocialManager socialManager, IClientSettings clientSettings, ILog log) {
			_socialManager = socialManager;
			_clientSettings = clientSettings;
			_log = log;
		}

		public void Initialize() {
			_socialManager.OnAuthenticationChanged += HandleAuthChanged;
			// Called once directly so a user who is already logged in starts telemetry without
			// waiting for the event.
			HandleAuthChanged();
		}

		private void HandleAuthChanged() {

			// _isInitialized turns repeated authentication events into no-ops after a successful
			// start.
			if (!_socialManager.IsLoggedIn || _isInitialized)
				return;

			try {

				if (!MemoryManager.GetInstance().ConstructMemoryPool()) {
					_log.Warning("Telemetry: Unable to construct memory pool");
					return;
				}
				
				if (!HTTPManager.GetInstance().Initialize(false)) {
					_log.Warning("Telemetry: Unable to initialize the http network");
					return;
				}

				if (!OnlinePlatformManager.GetInstance().Initialize(false)) {
					_log.Warning("Telemetry: Unable to initialize online platform externally");
					return;
				}

				_telemetryInstance = TelemetryManager.GetInstance().CreateTelemetryInstance();
				if (!_telemetryInstance.IsValid()) {
					_log.Warning("Telemetry: The telemetry instance is invalid");
					return;
				}

				_telemetryInstance.SetOnUserSpecificConfigurationAvailableCallback(OnUserSpecificConfigurationAvailable);

				_reportedPlatform = _socialManager.PlatformName;
				_reportedId = _socialManager.userId;

				_telemetryInstance.SetOnlinePlatformIdentifier(_reportedPlatform);
				_telemetryInstance.SetOnlinePlatformUserID(_reportedId);
				
				_reportedBuildId = SongsOfConquest.SystemInfo.Version;
				if (!_telemetryInstance.Start("SongsOfConquest", _reportedBuildId)) {
					_log.Warning("Telemetry: Unable to start the telemetry instance");
					return;
				}

				_log.Info("Telemetry: Analytics Started");
				// Set only here, after Start succeeded, just before OnAnalyticsStarted listeners
				// are told.
				_isInitialized = true;
				OnAnalyticsStarted?.Invoke();
			}
			catch (Exception e) {
					_log.Error("Telemetry: FAILED TO INITIALIZE! " + e.Message);
					_isInitialized = false;
				}
		}



		/// <summary>
		/// Static and tagged MonoPInvokeCallback because native code calls it back, which AOT
		/// platforms such as IL2CPP require.
		/// </summary>
		[MonoPInvokeCallback(typeof(Telemetry.OnUserSpecificConfigurationAvailableDelegate))]
		private static void OnUserSpecificConfigurationAvailable(string UserSpecificConfigurationJSONString) {
		}

		public bool SetState(string stateKey, string json) {

			if (!_isInitialized)
				return false;

			return TryUseInstanceMethod(() => {

				if (enableLogs) {
					_log.Info($"Telemetry: Set State {stateKey} to {json}");
				}
				
				return _telemetryInstance.SetStateSerialized(stateKey, json);
			});
		}

		/// <summary>
		/// Serializes the object's public fields with JsonUtility and sends them under obj.key.
		/// </summary>
		public bool SetState(AnalyticsState obj) {

			if (!_isInitialized)
				return false;

			return SetState(obj.key, JsonUtility.ToJson(obj));
		}

		public bool SubmitEvent(string eventKey, string json) {

			if (!_isInitialized)
				return false;

			return TryUseInstanceMethod(() => {

				if (enableLogs) {
					_log.Info($"Telemetry: Submit Event {eventKey} containing {json}");
				}

				return _telemetryInstance.SubmitSerialized(eventKey, json);
			});
		}

		public bool SubmitEvent(AnalyticsEvent obj) {

			if (!_isInitialized)
				return false;

			return SubmitEvent(obj.key, JsonUtility.ToJson(obj));
		}

		/// <summary>
		/// Shared guard for both string overloads: the callback, and with it the log line, runs
		/// only when the instance exists, is valid and is not terminated; otherwise it returns
		/// false.
		/// </summary>
		private bool TryUseInstanceMethod(Func<bool> callback) {

			if (!_isInitialized)
				return false;

			if (_telemetryInstance == null || !_telemetryInstance.IsValid() || _telemetryInstance.IsTerminated())
				return false;
			
			return callback.Invoke();
		}

		/// <summary>
		/// Always unsubscribes; the native release calls run only when startup completed.
		/// </summary>
		public void Dispose() {
			
			_socialManager.OnAuthenticationChanged -= HandleAuthChanged;
			
			if (_isInitialized) {
				_telemetryInstance?.Release();
				TelemetryManager.GetInstance()?.Release();
				MemoryManager.GetInstance()?.Release();
			}
		}
	}
}
