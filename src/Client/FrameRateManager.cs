/*
 * Sets Unity's vSync count and target frame rate from the client settings, the active scene, the
 * battery state and an idle throttle. Initialize subscribes UpdateFrameRate to settings and scene
 * changes and applies it once, and Dispose removes both subscriptions. Tick counts a timer down
 * and, when it runs out, marks the manager as throttling and reapplies the rate.
 * RequestHigherFrameRate resets the timer and lifts the throttle.
 */
using System;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Client
{
    public class FrameRateManager : IFrameRateManager, IInitializable, ITickable, IDisposable
    {
        private readonly IClientSettings _clientSettings;

        /// <summary>
        /// Starts at zero, so the first Tick drops below zero and throttles unless
        /// RequestHigherFrameRate has reset it first.
        /// </summary>
        private float _timeUntilFrameRateThrottle;
        private bool _isThrottlingFrameRate;
        private float _frameRateThrottleDelay;

        public FrameRateManager(IClientSettings clientSettings, IGameConfig gameConfig)
        {
            _clientSettings = clientSettings;
            // Seconds to wait before throttling, read from game config with 0.1 as the fallback.
            _frameRateThrottleDelay = gameConfig.TryGetValue("options.timeUntilFrameRateThrottle", 0.1f);
        }

        public void Initialize()
        {
            _clientSettings.OnSettingsChanged += UpdateFrameRate;
            SceneManager.activeSceneChanged += HandleSceneChanged;
            
            UpdateFrameRate();
        }

        public void Dispose()
        {
            _clientSettings.OnSettingsChanged -= UpdateFrameRate;
            SceneManager.activeSceneChanged -= HandleSceneChanged;
        }

        private void HandleSceneChanged(Scene oldScene, Scene newScene)
        {
            UpdateFrameRate();
        }

        private void UpdateFrameRate()
        {
            var currentScene = new SceneType(SceneManager.GetActiveScene().name);
            var isInMenuScene = currentScene.IsMenuScene();

            // With energy saving off, the user's target is applied directly (divider 0) and the
            // throttle flag is ignored. In menus the target is capped at the refresh rate, and -1
            // counts as uncapped. For example, a target of 144 on a 60 Hz screen becomes 60 in a
            // menu.
            if (_clientSettings.EnergySave == EnergySaveType.Off)
            {
                var targetFrameRate = _clientSettings.TargetFramerate;

                if (isInMenuScene)
                {
                    targetFrameRate = targetFrameRate == -1 ? GetScreenRefreshRate() : Mathf.Min(GetScreenRefreshRate(), targetFrameRate);
                }

                SetRefreshRateDivider(targetFrameRate, 0, _clientSettings.UseVSync);

                return;
            }

            // With energy saving on, menus run at a third of the refresh rate on a discharging
            // battery and at half otherwise. Other scenes run at the full rate until throttled,
            // then at half (1+1), or at a third (1+2) with Aggressive.
            var powerStatusRefreshRateDivider = SystemInfo.batteryStatus == BatteryStatus.Discharging
                ? 3
                : 2;

            var refreshRateDivider = isInMenuScene
                ? powerStatusRefreshRateDivider
                : 1;

            if (!isInMenuScene && _isThrottlingFrameRate)
            {
                var extraDivider = _clientSettings.EnergySave == EnergySaveType.Aggressive
                    ? 2
                    : 1;

                refreshRateDivider += extraDivider;
            }

            SetRefreshRateDivider(_clientSettings.TargetFramerate, Math.Clamp(refreshRateDivider, 0, 4), _clientSettings.UseVSync);
        }

        private static void SetRefreshRateDivider(int targetFrameRate, int refreshRateDivider, bool useVsync)
        {
            if (refreshRateDivider is < 0 or > 4)
            {
                throw new Exception("refreshRateDivider must be between 0 and 4");
            }

            // With vSync, the divider becomes the vSync count (at least 1) and the frame rate cap
            // is cleared, so the screen paces frames.
            if (useVsync)
            {
                QualitySettings.vSyncCount = Math.Max(1, refreshRateDivider);
                Application.targetFrameRate = -1;
            }
            else
            {
                QualitySettings.vSyncCount = 0;

                if (refreshRateDivider < 1)
                {
                    Application.targetFrameRate = targetFrameRate;
                }
                else
                {
                    var screenRefreshRate = GetScreenRefreshRate();
                    // Integer division, so a 144 Hz screen with divider 3 gives 48. The result is
                    // then capped by the user target, with -1 read as the full refresh rate.
                    var targetFrameRateFromDivider = screenRefreshRate / refreshRateDivider;

                    if (targetFrameRate == -1)
                    {
                        targetFrameRate = screenRefreshRate;
                    }

                    Application.targetFrameRate = Mathf.Min(targetFrameRateFromDivider, targetFrameRate);
                }
            }
        }

        public void RequestHigherFrameRate(float seconds = 0)
        {
            if (_clientSettings.EnergySave == EnergySaveType.Off)
            {
                if (_isThrottlingFrameRate)
                {
                    _isThrottlingFrameRate = false;
                    UpdateFrameRate();
                }

                return;
            }
            
            // The timer is reset to the larger of the configured delay and the requested seconds;
            // the rate is reapplied only if a throttle was active.
            _timeUntilFrameRateThrottle = Mathf.Max(_frameRateThrottleDelay, seconds);

            if (!_isThrottlingFrameRate)
            {
                return;
            }

            _isThrottlingFrameRate = false;
            UpdateFrameRate();
        }

        public int CurrentTargetFrameRate
        {
            get
            {
                // Under vSync the effective rate is the refresh rate divided by the vSync count,
                // for example 60 / 2 = 30. Without vSync, a non-positive cap reads as the refresh
                // rate.
                if (QualitySettings.vSyncCount > 0)
                {
                    return GetScreenRefreshRate() / QualitySettings.vSyncCount;
                }

                return Application.targetFrameRate <= 0
                    ? GetScreenRefreshRate()
                    : Application.targetFrameRate;
            }
        }

        private static int GetScreenRefreshRate()
        {
            // Rounds the fractional refresh rate, so 59.94 Hz counts as 60.
            return (int)Math.Round(Screen.currentResolution.refreshRateRatio.value);
        }

        public void Tick()
        {
            _timeUntilFrameRateThrottle -= Time.deltaTime;

            // The timer keeps falling below zero after throttling, so the flag check makes the
            // rate be reapplied once per throttle rather than every frame.
            if (!(_timeUntilFrameRateThrottle <= 0)
                || _isThrottlingFrameRate)
            {
                return;
            }

            _isThrottlingFrameRate = true;
            UpdateFrameRate();
        }
    }
}
