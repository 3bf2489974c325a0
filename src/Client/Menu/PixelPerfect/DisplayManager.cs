/*
 * Chooses and applies the screen resolution and fullscreen mode, saving both to client settings.
 * Each request builds a list of candidates, either one chosen resolution or the retriever's list
 * for the current mode, and SetResolutionRecursive tries them in order. After each attempt it
 * waits one frame and checks the screen's actual size before it accepts that candidate or moves to
 * the next. Both entry points share the _isSettingResolution flag, so only one chain of attempts
 * runs at a time. LateTick watches for the screen's fullscreen state changing outside this class
 * and re-runs selection for the new mode.
 */
using System;
using System.Linq;
using System.Text;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Utilities;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.PixelPerfect
{
    public class DisplayManager : IDisplayManager, ILateTickable
    {
        private IClientSettings _clientSettings;
        private IResolutionRetriever _bestResolution;
        private IAsyncTaskProcessor _taskProcessor;

        private IScreen _screen;
        private PlatformInformation _platformInformation;
        
        private bool _fullscreen;
        private int _setResolutionMode;
        /// <summary>
        /// True while a chain of attempts is waiting on frames. It is cleared only when a candidate
        /// succeeds or every candidate fails, so any request that arrives meanwhile is dropped.
        /// </summary>
        private bool _isSettingResolution;

        /// <summary>
        /// Text record of the latest request, cleared at the start of each request and read through
        /// GetLog.
        /// </summary>
        private StringBuilder _log = new StringBuilder();

        public DisplayManager(IClientSettings clientSettings, IResolutionRetriever bestResolution, IAsyncTaskProcessor taskProcessor, IScreen screen, PlatformInformation platformInformation)
        {
            _clientSettings = clientSettings;
            _bestResolution = bestResolution;
            _taskProcessor = taskProcessor;
            _screen = screen;
            _platformInformation = platformInformation;

            // Platforms that do not allow windowed mode are forced to fullscreen, whatever the
            // saved setting says.
            var fullscreen = _clientSettings.Fullscreen || !AllowWindowed;
            _fullscreen = fullscreen;
            
            var storedResolution = _clientSettings.StoredResolution;
            
            if (string.IsNullOrEmpty(storedResolution) == false)
            {
                // Resolution is a struct, so a miss returns a default value rather than null,
                // which is why the string comparison follows.
                var foundResolution = GetAvailableResolutions().FirstOrDefault(x => x.ToString() == storedResolution);
                if (foundResolution.ToString() == storedResolution) //Make sure it found something.
                {
                    SetResolution(foundResolution);
                }
                else
                {
                    // A saved resolution that is no longer offered falls back to trying the
                    // retriever's list for the current mode.
                    SetResolution(fullscreen);
                }
            }
            else
            {
                SetResolution(fullscreen);
            }
        }

        private string PrintResolutionArray(Resolution[] resolutions)
        {
            var print = string.Empty;
            // Prints at most the first five entries, and an empty array gives an empty string. Two
            // entries give, for example, "1920x1080(60Hz), 1280x720(60Hz)".
            int length = Mathf.Min(5, resolutions.Length);
            for (var i = 0; i < length; i++)
            {
                var res = resolutions[i];
                print += res.width + "x" + res.height + "(" + res.refreshRateRatio.value + "Hz)";
                if (i < length - 1)
                {
                    print += ", ";
                }
            }

            return print;
        }

        public bool Fullscreen
        {
            get
            {
                // Outside play mode the cached flag is returned and the screen is not queried.
                if (!Application.isPlaying)
                {
                    return _fullscreen;
                }
                return _screen.IsFullscreen;
            }

            // Setting this re-runs selection for the requested mode, and a windowed request
            // becomes fullscreen where windowed mode is not allowed.
            set => SetResolution(value || !AllowWindowed);
        }

        private void SetResolution(bool fullscreen)
        {
            // The mode and the saved setting are updated even when a chain is already running and
            // the rest of the request is dropped.
            _fullscreen = fullscreen;
            _clientSettings.Fullscreen = fullscreen;

            if (_isSettingResolution)
            {
                return;
            }
            
            _isSettingResolution = true;
            // Candidates come from the retriever for the mode just stored, and they are tried in
            // array order.
            var resolutions = GetAvailableResolutions();

            _log.Clear();
            _log.AppendLine($"Set best resolution (fullscreen: {fullscreen})");
            _log.AppendLine("Top 5 best resolutions:");
            _log.AppendLine(PrintResolutionArray(resolutions));
            
            Log.Info($">> fullscreen:({_fullscreen.ToString()}) Top 5 Best Resolutions {PrintResolutionArray(resolutions)}".Magenta());
            SetResolutionRecursive(resolutions);
        }

        public void SetResolution(Resolution resolution)
        {
            _log.Clear();
            // The log is cleared before the busy check, so even a dropped request resets it.
            _log.AppendLine($"SetResolution: {resolution.ToString()}");
            
            if (_isSettingResolution)
            {
                return;
            }
            _isSettingResolution = true;
            // A chain with one candidate: if the screen does not report this size a frame later,
            // the chain ends in the failure branch.
            SetResolutionRecursive(new [] { resolution });
        }

        public Resolution[] GetAvailableResolutions()
        {
            return _fullscreen ? _bestResolution.FullscreenResolutions() : _bestResolution.WindowedResolutions();
        }

        public Resolution[] GetAvailableWindowedResolutions()
        {
            return _bestResolution.WindowedResolutions();
        }
        public Resolution[] GetAvailableFullscreenResolutions()
        {
            return _bestResolution.FullscreenResolutions();
        }

        public string GetLog()
        {
            return _log.ToString();
        }

        private void SetResolutionRecursive(Resolution[] possibleResolutions, int currentIndex = 0)
        {
            // Reached once every candidate has been tried, or straight away for an empty array.
            // The busy flag is released so later requests can run, and the saved resolution stays
            // unchanged.
            if (currentIndex >= possibleResolutions.Length)
            {
                _log.AppendLine("Failed to set a new resolution on the screen! All options failed!");
                Log.Info("Failed to set a new resolution on the screen! All options failed");
                _isSettingResolution = false;
                return;
            }
            
            var resolution = possibleResolutions[currentIndex];
            
            // Reads the cached _fullscreen, so a mode change made while the chain runs applies to
            // the later attempts.
            _screen.SetResolution(resolution.width, resolution.height, _fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, resolution.refreshRateRatio);

            // The size is checked a frame after the request. The callback either ends the chain or
            // moves on to the next index.
            _taskProcessor.WaitForNextFrame(1).Wait(() =>
            {
                // WORKAROUND: Chrome and Mobile has a bug where the Screen.currentResolution was being changed.
                //             We can compare screen width/height to be sure we've actually correctly set the resolution at this time. 
                if (_screen.Width == resolution.width && _screen.Height == resolution.height)
                {
                    _log.AppendLine($"Setting a new resolution. Best match: {resolution.ToString()}");
                    Log.Info($"Setting a new resolution. Best match: {resolution.ToString()}");
                    
                    _isSettingResolution = false;
                    // Only a confirmed resolution is saved, and its ToString form is what the
                    // constructor matches against on the next start.
                    _clientSettings.StoredResolution = resolution.ToString();
                    
                    // The shared display size is updated before listeners are notified, so
                    // OnResolutionChanged handlers read the new values.
                    DisplayInformation.Width = resolution.width;
                    DisplayInformation.Height = resolution.height;
                    
                    DisplayInformation.OnResolutionChanged?.SafeInvoke();
                    return;
                }
                
                SetResolutionRecursive(possibleResolutions, currentIndex + 1);
            });
        }

        public void LateTick()
        {
            // A mismatch is checked again a frame later, so a mismatch that has cleared by then
            // starts no new request.
            if (_fullscreen != _screen.IsFullscreen)
            {
                _taskProcessor.WaitForNextFrame(1).Wait(() =>
                {
                    if (_fullscreen != _screen.IsFullscreen)
                    {
                        SetResolution(_screen.IsFullscreen);
                    }
                });
            }
        }

        public bool AllowWindowed
        {
            get
            {
                // Windowed mode is allowed only on standalone builds that the platform information
                // does not report as a console.
                var isValidPlatform = Fennelia.Utilities.Platform.Current == Fennelia.Utilities.Platform.Type.Standalone;
                var isConsole = _platformInformation.Platform == SongsOfConquest.SocialPlatforms.Platform.Console;
                return  isValidPlatform && !isConsole;
            }
        }
    }
}
