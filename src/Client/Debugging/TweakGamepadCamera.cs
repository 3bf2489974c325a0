/*
 * Per-frame debug handler: while the client's gamepad debug setting TweakJoyconCameraSpeed is on,
 * it reads an axis to nudge the Joy-Con camera speed, toggles pan acceleration on a button press
 * and shows both values in the debug value monitor. It registers itself as an input poller on the
 * first tick the setting is on. On the first tick the setting is off, or on Dispose, it
 * unregisters and clears its monitor values. _wasTweakingJoycon records which state was last
 * entered, so registering and unregistering happen once per switch and not every frame.
 */
using Fennelia.Debugging;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
    public class TweakGamepadCamera : System.IDisposable, ITickable
    {
        private readonly IInputManager _inputManager;
        private readonly CameraSettings _cameraSettings;
        private readonly IClientSettings _clientSettings;
        private readonly IDebugValueMonitor _debugValueMonitor;
        private readonly ITime _time;
        private bool _wasTweakingJoycon = false;

        public TweakGamepadCamera(IInputManager inputManager, 
            AbstractCameraController.Settings cameraSettings,
            IClientSettings clientSettings,
            IDebugValueMonitor debugValueMonitor,
            ITime time)
        {
            _inputManager = inputManager;
            // Only the gamepad settings object is kept, and the edits below change that instance
            // in place, so any other code holding the same CameraSettings sees the new values.
            _cameraSettings = cameraSettings.Gamepad;
            _clientSettings = clientSettings;
            _debugValueMonitor = debugValueMonitor;
            _time = time;
        }

        public void Dispose()
        {
            _debugValueMonitor.ClearValues(this);
            _inputManager.Unregister(this);
        }

        public void Tick()
        {
            if (_clientSettings.Gamepad.DebugSettings.TweakJoyconCameraSpeed) {
                if (!_wasTweakingJoycon) {
                    _wasTweakingJoycon = true;
                    _inputManager.RegisterAsButtonPoller(this, InputLevel.DebugOverlay);
                }
                var change = _inputManager.GetAxis(this, InputActions.Gamepad.DebugTweakJoyconSpeed);
                // Scaling by frame time makes a full axis deflection of 1 change the modifier by
                // 0.15 per second; for example, at 0.02 s per frame that is +0.003 per tick.
                change *= .15f * _time.DeltaTime;
                _cameraSettings.JoyConSpeedModifier += change;
                // Clamping to 0..2 means that holding the axis past a bound leaves the modifier at
                // that bound.
                _cameraSettings.JoyConSpeedModifier = Mathf.Clamp(_cameraSettings.JoyConSpeedModifier, 0f, 2f);

                if (_inputManager.IsKeyDown(this, InputActions.Gamepad.UIExtraButton2)) {
                    _cameraSettings.UsePanAcceleration = !_cameraSettings.UsePanAcceleration;
                }

                _debugValueMonitor.SetValue("Joycon/Spacing", "", this);
                _debugValueMonitor.SetValue("Joycon/CamSpeed", _cameraSettings.JoyConSpeedModifier.ToString("0.000"), this);
                _debugValueMonitor.SetValue("Joycon/UseCamAcc", _cameraSettings.UsePanAcceleration, this);
            }
            else if (_wasTweakingJoycon) {
                // Clearing the flag first means a later re-enable registers the poller again.
                _wasTweakingJoycon = false;
                _debugValueMonitor.ClearValues(this);
                _inputManager.Unregister(this);
            }
        }
    }
}
