/*
 * Drives a camera rig over the map plane through a small state machine that LateTick advances. The
 * rig can snap to a point, glide toward a target, or pan from stick, screen-drag and screen-edge
 * input, and every rig write is clamped to the map rectangle. Camera signals and public methods
 * set a shared target position and switch state. A move request first waits for the cartography
 * facade to update the cells between the current and target positions, and only then starts the
 * glide. Shakes, fades and delayed snaps run as coroutines or delayed tasks on the async task
 * processor, while subclasses supply fixed panning, clamping, HUD hooks and focus-point snapping.
 */
#nullable enable

using System;
using System.Collections;
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Entities.Adventure;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

namespace SongsOfConquest.Client
{
	/// <summary>
	/// Subclasses must provide fixedPanning and may override clamping, InternalLateTick, the HUD
	/// hooks and SnapToCameraIdentifier. The constructor subscribes to input and signals, so
	/// Dispose must be called to remove those subscriptions.
	/// </summary>
	public abstract class AbstractCameraController
        : ICameraController
        , ILateTickable
        , IDisposable
        , ICameraDebugController
    {
        /// <summary>
        /// Serializable so it can be set up as data; it holds one CameraSettings set per input
        /// mode, and RefreshCameraSettings picks between them.
        /// </summary>
        [Serializable]
        public class Settings
        {
            /// <summary>
            /// Every state moves this rig's world position; the shake coroutine writes its local
            /// position instead.
            /// </summary>
            public UnityTransform CameraRigTransform = default!;
            public CameraSettings MouseKeyboard = default!;
            public CameraSettings Gamepad = default!;
        }

        protected ITime _time;
        protected IInputManager _inputManager;
        protected IAsyncTaskProcessor _taskProcessor;
        protected ICameraLookup _cameraLookup;
        protected ICartographyConverter _converter;

        private readonly ICartographyFacade _cartography;
        private readonly ICameraSignalsInternal _cameraSignals;
        private readonly ICommandWaiter _commandWaiter;
        private readonly IFrameRateManager _frameRateManager;

        /// <summary>
        /// These two are field-injected after construction, so neither can be used while the
        /// constructor runs.
        /// </summary>
        [Inject]
        private readonly ISceneLoader _sceneLoader = default!;

        [Inject]
        protected readonly IClientSettings _clientSettings = null!;

        /// <summary>
        /// Replaced by RefreshCameraSettings whenever the input mode changes; drag panning and
        /// stick speed read from it.
        /// </summary>
        private CameraSettings _currentCameraSettings;

        /// <summary>
        /// Clamp bounds built by RecalculateAreaRect, with rect x as world x and rect y as world z.
        /// Until that method runs the rect is all zeros, so with clamping on, x and z are pinned to
        /// 0.
        /// </summary>
        protected Rect _mapAreaRect;
        /// <summary>
        /// Speed cap for the glide toward a target; it is reset to zero on entering the glide and
        /// grows each frame.
        /// </summary>
        private float _maxSpeed;
        
        /// <summary>
        /// Time since drag panning last updated; it drives the 0.4 s glide-out of the pan velocity.
        /// </summary>
        private float _panDropOffTimer;
        private const float _panVelocityDropOffTime = 0.4f;
        /// <summary>
        /// Per-axis cap on the glide-out velocity, in world units per frame at 60 fps.
        /// </summary>
        private const float _maxDropoffVelocity = 0.2f;
        private bool _panningEnded;
        
        private Settings _settings;
        
        /// <summary>
        /// Serves both as the viewport margin for edge panning and as the dead zone for the
        /// smoothed stick.
        /// </summary>
        private const float _edgePanFidelity = 0.001f;
        /// <summary>
        /// Seconds the cursor must stay at an edge before edge panning starts.
        /// </summary>
        private const float _edgePanDelay = 0.1f;
        private const float _edgePanBattleMaxSpeed = .3f;
        private const float _edgePanAdventureMaxSpeed = .3f;
        private const float _edgePanBattleAcceleration = .1f;
        private const float _edgePanAdventureAcceleration = .2f;
        private const float _edgePanBattleDeceleration = .5f;
        private const float _edgePanAdventureDeceleration = .5f;

        /// <summary>
        /// Constant pan added to the stick vector before delta-time scaling; x maps to world x and
        /// y to world z.
        /// </summary>
        protected abstract float2 fixedPanning {get;}
        
        private float _edgePanCurrentSpeedX;
        private float _edgePanCurrentSpeedZ;
        private float _edgePanTimer;
        private bool _onEdge;
        
        /// <summary>
        /// Horizontal plane through the origin, used to find where the viewport corners meet the
        /// ground.
        /// </summary>
        private Plane _plane;

        protected virtual bool allowClamping { get; } = true;

        /// <summary>
        /// Toggled by the trailer lock-camera input; while it is true, pan-and-move ignores all
        /// input.
        /// </summary>
        private bool _isTrailerLocked = false;
        protected bool _isLocked = false;
        private bool _isMoving;
        /// <summary>
        /// Each registered state gets optional enter, update and exit callbacks; LateTick calls
        /// Update on it once per frame.
        /// </summary>
        private StateMachine<State> _stateMachine = new StateMachine<State>("UnknownGraph");

        private bool _enableDragging = true;

        /// <summary>
        /// World offset added each frame by pan-and-move, either while dragging or while gliding
        /// out after a drag.
        /// </summary>
        private Vector3 _currentWorldPanVelocity = Vector3.zero;
        /// <summary>
        /// Velocity captured on the last drag frame; the glide-out starts from this value.
        /// </summary>
        private Vector3 _endWorldPanVelocity = Vector3.zero;
        /// <summary>
        /// Exponentially smoothed stick value, cleared on leaving pan-and-move.
        /// </summary>
        private Vector2 _stickInput = Vector2.zero;
        private Vector3 _targetPosition = Vector3.zero;
        /// <summary>
        /// Latest requested glide target. It is read only when the cartography update completes, so
        /// a newer request made during the wait wins.
        /// </summary>
        private Vector3 _targetPositionAfterCartographyGeneration = Vector3.zero;
        /// <summary>
        /// Added to the target while gliding. MoveToIncludePosition does not reset it, so its glide
        /// carries the offset of the last MoveToPosition.
        /// </summary>
        private Vector3 _targetOffset = Vector3.zero;

        public AbstractCameraController(
            ITime time,
            IInputManager inputManager,
            IAsyncTaskProcessor taskProcessor,
            ICameraLookup cameraLookup,
            Settings settings,
            ICartographyConverter converter,
            ICartographyFacade cartography,
            ICameraSignalsInternal cameraSignals,
            IFrameRateManager frameRateManager,
            [InjectOptional] ICommandWaiter commandWaiter)
        {
            _time = time;
            _inputManager = inputManager;
            _taskProcessor = taskProcessor;
            _cameraLookup = cameraLookup;
            _settings = settings;
            _converter = converter;
            _cartography = cartography;
            _cameraSignals = cameraSignals;
            _commandWaiter = commandWaiter;
            _plane = new Plane(Vector3.up, Vector3.zero);

            // Dispose undoes this registration with Unregister.
            _inputManager.RegisterAsButtonPoller(this, InputLevel.RequestedAction);

            _inputManager.AddInputCallback(
                    InputLevel.Gameplay,
                    InputActions.Trailer.LockCamera,
                    () => { _isTrailerLocked = !_isTrailerLocked;}
                );
                
            // Settings follow the input mode. The direct call picks the set for the current mode
            // and throws if that mode is neither mouse-keyboard nor gamepad.
            _inputManager.OnControlsChanged += RefreshCameraSettings;
            RefreshCameraSettings();

            // Both glide states share the same callbacks; they differ only in how IsMovementForced
            // and AbortMoveToTargetAndGotoPan treat them.
            _stateMachine.RegisterState(State.MoveToTarget, MoveToTargetEnter, MoveToTargetUpdate);
            _stateMachine.RegisterState(State.MoveToTargetForced, MoveToTargetEnter, MoveToTargetUpdate);
            _stateMachine.RegisterState(State.PanAndMove, null, HandlePanAndMoveUpdate, PanAndMoveExit);
            // Snap has only an enter step, and that step moves on to pan-and-move by itself.
            _stateMachine.RegisterState(State.SnapToPosition, SnapToPositionEnter, null);

            _cameraSignals.OnMoveToPosition += OnMoveToPosition;
            _cameraSignals.OnSnapToPosition += SnapToPosition;
            _cameraSignals.OnFadeToBlack += StartFade;
            _frameRateManager = frameRateManager;

            // Starting in snap passes straight into pan-and-move; because the target is still
            // zero, no position is set.
            _stateMachine.ChangeState(State.SnapToPosition);
        }

        /// <summary>
        /// Lets a subclass end an unforced glide when the user takes over. It has no effect while
        /// locked, while a forced request is pending, or during the forced glide.
        /// </summary>
        protected void AbortMoveToTargetAndGotoPan()
        {
            if (_forced == false && _isLocked == false && _stateMachine.CurrentStateType == State.MoveToTarget)
            {
                _stateMachine.ChangeState(State.PanAndMove);
            }
        }

        /// <summary>
        /// Removes the signal, input and controls-changed subscriptions made in the constructor so
        /// a disposed instance stops receiving them.
        /// </summary>
        public virtual void Dispose()
        {
            _cameraSignals.OnMoveToPosition -= OnMoveToPosition;
            _cameraSignals.OnSnapToPosition -= SnapToPosition;
            _cameraSignals.OnFadeToBlack -= StartFade;
            
            _inputManager.Unregister(this);
            _inputManager.OnControlsChanged -= RefreshCameraSettings;
        }

        private void RefreshCameraSettings()
        {
            _currentCameraSettings = _inputManager.CurrentInputMode switch
            {
                InputMode.MouseKeyboard => _settings.MouseKeyboard,
                InputMode.Gamepad => _settings.Gamepad,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Signal handler: glides with no offset and allows small movements.
        /// </summary>
        protected virtual void OnMoveToPosition(Vector3 position, bool forced)
        {
                MoveToPosition(position, false, Vector3.zero, forced);
        }

        public bool EnableDragging
        {
            set => _enableDragging = value;
            get => _enableDragging;
        }

        /// <summary>
        /// True while a forced MoveToPosition waits for cartography or a forced glide runs; the
        /// Position setter and SnapToPosition do nothing during that time.
        /// </summary>
        protected bool IsMovementForced => _forced || _stateMachine.CurrentStateType == State.MoveToTargetForced;

        public Vector3 Position
        {
            get => _settings.CameraRigTransform.Position;
            // A direct write takes over from an unforced glide by switching to pan-and-move, then
            // clamps through SetPosition.
            set
            {
                if (IsMovementForced)
                {
	                return;
                }

                if (_stateMachine.CurrentStateType == State.MoveToTarget)
                {
                    _stateMachine.ChangeState(State.PanAndMove);
                }

                SetPosition(value);
            }
        }

        /// <summary>
        /// Every rig move goes through here. It clamps to the map rect when allowClamping holds,
        /// and any move over 0.01 units asks the frame-rate manager for a higher rate.
        /// </summary>
        protected void SetPosition(Vector3 position)
        {
	        if (allowClamping)
	        {
		        position.x = Mathf.Clamp(position.x, _mapAreaRect.xMin, _mapAreaRect.xMax);
		        position.z = Mathf.Clamp(position.z, _mapAreaRect.yMin, _mapAreaRect.yMax);
	        }

	        // Tiny corrections, such as the final step of a glide, do not raise the frame rate.
	        if (Vector3.Distance(_settings.CameraRigTransform.Position, position) > 0.01f)
	        {
		        _frameRateManager.RequestHigherFrameRate(0f);
	        }
	        
            _settings.CameraRigTransform.Position = position;
        }

        /// <summary>
        /// Returns the midpoint between the first and last map cells, kept at the rig's current
        /// height.
        /// </summary>
        public Vector3 CalculateCenterPosition()
        {
            var bottomLeft = CalculateBottomLeftPosition();
            var topRight = CalculateTopRightPosition();

            var center = Vector3.Lerp(bottomLeft, topRight, 0.5f);

            return new Vector3(center.x, Position.y, center.z);
        }

        public void RecalculateAreaRect()
        {
	        var bottomLeft = CalculateBottomLeftPosition();
	        var topRight = CalculateTopRightPosition();

            // MinMaxRect takes world z as the rect's y, so yMin and yMax in SetPosition are world
            // z bounds.
            _mapAreaRect = Rect.MinMaxRect(bottomLeft.x, bottomLeft.z, topRight.x, topRight.z);
        }

        public Vector3 CalculateBottomLeftPosition()
        {
            return _converter.PointToWorld(int2.zero);
        }

        /// <summary>
        /// The last cell is WorldSize minus one on each axis; for example, a 64x48 map gives cell
        /// (63, 47).
        /// </summary>
        public Vector3 CalculateTopRightPosition()
        {
            return _converter.PointToWorld(_converter.WorldSize - new int2(1, 1));
        }

        /// <summary>Glides to the position, with no offset, allowing small movements, not forced.</summary>
        public void MoveToPosition(Vector3 position)
        {
            MoveToPosition(position, false, Vector3.zero);
        }

        /// <summary>
        /// This debug setting gates all glides; when it is off, the call returns before touching
        /// any state.
        /// </summary>
        public void MoveToPosition(Vector3 position, bool disableSmallMovements, Vector3 offset, bool forced = false)
        {
            if (!_clientSettings.Debug.EnableMoveToPosition) return;

            // Set before the asynchronous wait so that the Position setter and SnapToPosition stay
            // blocked until the completion callback clears it.
            _forced = forced;

            _targetPositionAfterCartographyGeneration = position;

            // A target already well inside the view is ignored. For example, viewport (0.5, 0.5)
            // gives distances (1, 1) and returns, while (0.9, 0.5) gives (0.2, 1) and proceeds.
            // The stored target above is updated either way.
            if (disableSmallMovements)
            {
                var distances = GetDistanceFromEdge(position);

                if (distances.x >= 0.3f && distances.y >= 0.35f)
                {
                    return;
                }
            }

            // The map cells of the current and requested positions bound the area the cartography
            // facade refreshes before the glide.
            var a = _converter.WorldToPoint(Position);
            var b = _converter.WorldToPoint(position);
            
            _cartography.ForceUpdateBetween(a, b, 1)
                .Wait(
                    () =>
                    {
                        // Runs when the update finishes. It reads the latest stored target rather
                        // than this call's argument, and keeps the rig height so only x and z
                        // change.
                        _targetOffset = offset;
                        _targetPosition = _targetPositionAfterCartographyGeneration;
                        _targetPosition.y = _settings.CameraRigTransform.Position.y;
                        _stateMachine.ChangeState(forced ? State.MoveToTargetForced : State.MoveToTarget);
                        // From here on, forced status comes from the MoveToTargetForced state
                        // alone.
                        _forced = false;
                    }
                );
        }

        /// <summary>
        /// Ignored during forced movement. Otherwise the snap state's enter step moves the rig to
        /// the point at its current height, then pan-and-move resumes.
        /// </summary>
        public void SnapToPosition(Vector3 position)
        {
            if (IsMovementForced)
            {
	            return;
            }

            _targetPosition = position;
            _targetPosition.y = _settings.CameraRigTransform.Position.y;
            _stateMachine.ChangeState(State.SnapToPosition);
        }

        /// <summary>
        /// Shifts the view the least distance that brings the position inside a padded viewport
        /// frame. Paddings are viewport fractions trimmed from each side; for example, 0.1 left and
        /// right gives a frame spanning x 0.1 to 0.9.
        /// </summary>
        public void MoveToIncludePosition(Vector3 position, float leftPadding, float rightPadding, float topPadding, float bottomPadding, bool forced = false)
        {
            if (!_clientSettings.Debug.EnableMoveToPosition) return;

            // These are the ground points under the four padded viewport corners, plus the point
            // under the centre, which gives a reference height.
            Vector3 bottomLeft = GetWorldPosition(new Vector3(leftPadding, bottomPadding));
            Vector3 bottomRight = GetWorldPosition(new Vector3(1 - rightPadding, bottomPadding));
            Vector3 topLeft = GetWorldPosition(new Vector3(leftPadding, 1 - topPadding));
            Vector3 topRight = GetWorldPosition(new Vector3(1 - rightPadding, 1 - topPadding));
            Vector3 currentLocation = GetWorldPosition(new Vector3(0.5f, 0.5f));

            // Axis-aligned world bounds of the four corner points.
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            
            min = Vector3.Min(min, bottomLeft);
            min = Vector3.Min(min, bottomRight);
            min = Vector3.Min(min, topLeft);
            min = Vector3.Min(min, topRight);
            
            max = Vector3.Max(max, bottomLeft);
            max = Vector3.Max(max, bottomRight);
            max = Vector3.Max(max, topLeft);
            max = Vector3.Max(max, topRight);

            // The target takes the height of the ground point under the view centre, so the corner
            // offsets are compared at that height.
            var position2 = position;
            position2.y = currentLocation.y;
            var tl = position2 - topLeft;
            var tr = position2 - topRight;
            var bl = position2 - bottomLeft;
            var br = position2 - bottomRight;

            // Keeps the offset from the nearest padded corner, then zeroes each axis on which the
            // target is already inside the bounds. A target only beyond the right side therefore
            // moves the rig along x alone, by its x distance from that corner.
            var dif = tl;
            if (tr.sqrMagnitude < dif.sqrMagnitude)
            {
                dif = tr;
            }
            if (bl.sqrMagnitude < dif.sqrMagnitude)
            {
                dif = bl;
            }
            if (br.sqrMagnitude < dif.sqrMagnitude)
            {
                dif = br;
            }
            
            if (position2.x >= min.x && position2.x <= max.x)
            {
                dif.x = 0;
            }
            if (position2.z >= min.z && position2.z <= max.z)
            {
                dif.z = 0;
            }

            // The target is already inside on both axes, so nothing moves.
            if (dif.x == 0 && dif.z == 0) return;
            
            // The offset is applied to the rig position at rig height; the glide then adds
            // _targetOffset.
            _targetPosition = _settings.CameraRigTransform.Position + dif;
            _targetPosition.y = _settings.CameraRigTransform.Position.y;
            _stateMachine.ChangeState(forced ? State.MoveToTargetForced : State.MoveToTarget);
        }

        /// <summary>
        /// When the converter's raycast misses the map, the point comes from ViewportToWorldPoint.
        /// Its depth is the distance from the rig to the world point under the screen centre.
        /// </summary>
        private float3 GetWorldPosition(Vector3 viewPortPosition)
        {
	        if (!_converter.Raycast(Camera.ViewportPointToRay(viewPortPosition), out var hit))
	        {
		        var center = Camera.ScreenToWorldPoint(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
		        var offset = (center - _settings.CameraRigTransform.Position).magnitude;

		        viewPortPosition.z = offset;
		        hit = Camera.ViewportToWorldPoint(viewPortPosition);
	        }

            return hit;
        }

        public void MoveToIncludePosition(Vector3 position, bool forced = false)
        {
	        MoveToIncludePosition(position, 0f, 0f, 0f, 0f, forced);
        }

        /// <summary>
        /// Shake needs a camera; the coroutine then runs on the task processor.
        /// </summary>
        public void Shake(float magnitude, float duration, float smoothness)
        {
            if (Camera == null)
            {
                return;
            }

	        _taskProcessor.Process(
                InternalShake(magnitude, duration, smoothness)
            );
        }

        IEnumerator InternalShake(float magnitude, float duration, float smoothness)
        {
            // Smoothness 0 gives a blend rate of 100 and 1 gives 1. The per-frame factor is
            // DeltaTime times that rate; for example, 0.016 * 100 = 1.6, which Lerp clamps to 1,
            // so the shake jumps straight to each sample.
            var smoothAmount = Mathf.Lerp(100, 1, smoothness);
            
            Vector3 shake = Vector3.zero;

            var time = 0f;

            while (time < duration)
            {
                // Magnitude falls linearly to zero over the duration; halfway through, samples
                // come from a circle of half the radius.
                var f = time / duration;
                var frameMagnitude = Mathf.Lerp(magnitude, 0f, f);
                // The unit-circle sample lies in the horizontal plane, with its x mapped to x and
                // its y mapped to z.
                var randomSample2d = UnityEngine.Random.insideUnitCircle * frameMagnitude;

                shake = Vector3.Lerp(shake, new Vector3(randomSample2d.x, 0, randomSample2d.y), _time.DeltaTime * smoothAmount);
                
                _settings.CameraRigTransform.LocalPosition = shake;

                time += _time.DeltaTime;
                
                yield return null;
            }

            // Reset to zero
            _settings.CameraRigTransform.LocalPosition = Vector3.zero;
        }

        /// <summary>
        /// Does nothing until a camera brain exists. Then it advances the current state, runs the
        /// subclass tick, and keeps the higher frame rate while the brain is blending.
        /// </summary>
        public void LateTick()
        {
            var brain = _cameraLookup.GetBrain();
	        if (brain == null)
	        {
		        return;
	        }
	        
	        _stateMachine.Update();
	        
            InternalLateTick();

            if (brain.IsBlending)
            {
	            _frameRateManager.RequestHigherFrameRate();
            }
        }

        protected virtual void InternalLateTick()
        {
        }

        /// <summary>
        /// A zero target counts as none, so the rig stays put (a request to the exact origin is
        /// skipped too). Either way, the state moves straight on to pan-and-move.
        /// </summary>
        private void SnapToPositionEnter()
        {
	        if (_targetPosition != Vector3.zero)
	        {
		        SetPosition(_targetPosition);
	        }
	        _stateMachine.ChangeState(State.PanAndMove);
        }

        /// <summary>
        /// Set by MoveToPosition from the call until the cartography callback.
        /// </summary>
        private bool _forced;
        private float _currentPanTimer;
        /// <summary>
        /// Makes SignalPositionReached fire once per glide.
        /// </summary>
        private bool _haveSignalPositionReached;
        private bool _forceHigherFrameRate;
        private float _timeUntilFrameRateThrottle;
        /// <summary>
        /// Smooth time passed to SmoothDamp, in seconds.
        /// </summary>
        private const float CamMoveToTargetSpeed = 0.05f;
        /// <summary>
        /// The cap and its growth per second are both 2048, so the cap reaches its maximum one
        /// second into a glide.
        /// </summary>
        private const float CamMoveToTargetMaxSpeed = 2048;
        private const float CamMoveToTargetMaxSpeedIncrease = 2048;

        private void MoveToTargetEnter()
        {
            _maxSpeed = 0;
            _haveSignalPositionReached = false;
        }
        
        /// <summary>
        /// SmoothDamp gets a fresh zero velocity every frame, so each step starts from rest. The
        /// step is capped by a max speed that grows from zero; after 0.1 s the cap is about 204.8
        /// units per second.
        /// </summary>
        private void MoveToTargetUpdate()
        {
	        var targetPos = _targetPosition + _targetOffset;
	        var smoothSpeed =Vector3.zero;

            _maxSpeed += Time.smoothDeltaTime * CamMoveToTargetMaxSpeedIncrease;
            if (_maxSpeed > CamMoveToTargetMaxSpeed)
            {
                _maxSpeed = CamMoveToTargetMaxSpeed;
            }

            var position = Vector3.SmoothDamp(Position, targetPos, ref smoothSpeed, CamMoveToTargetSpeed, _maxSpeed, Time.smoothDeltaTime);
            SetPosition(position);

            // Position-reached is signalled once, within 1 unit of the target. Within 0.01 units
            // the rig is set on the target and pan-and-move takes over.
            if (!_haveSignalPositionReached && Vector3.Distance(position, targetPos) < 1.0f)
            {
                _cameraSignals.SignalPositionReached();
                _haveSignalPositionReached = true;
            }

            if (Vector3.Distance(position, targetPos) < 0.01f)
            {
                SetPosition(targetPos);
                _stateMachine.ChangeState(State.PanAndMove);
            }
        }

        /// <summary>
        /// Camera input counts in adventure scenes, and in battle only with the debug
        /// interactive-camera setting.
        /// </summary>
        protected bool IsEnabled()
        {
            return _sceneLoader.Current == SceneType.Adventure
                   || (_sceneLoader.Current == SceneType.Battle && _clientSettings.Debug.EnableBattleInteractiveCamera);
        }
        
        /// <summary>
        /// Returns this frame's edge-pan offset for the cursor. Outside the viewport it stops at
        /// once. Within 0.001 of a border it builds per-axis speed after the delay. Away from the
        /// edges it decays the speed while still drifting.
        /// </summary>
        private Vector3 GetEdgePanDirection(Vector3 cursorPosition)
        {
            var dir = Vector3.zero;
            var normalizedCoord = _cameraLookup.GetBrainCamera().ScreenToViewPortPoint(cursorPosition);

            var maxSpeed = 0f;
            var accelerating = 0f;
            var deceleration = 0f;
            var settingsViewChange = false;

            // With the cursor outside the window, speeds reset immediately, so panning stops
            // without decay.
            if (normalizedCoord.x > 1 || normalizedCoord.x < 0 || normalizedCoord.y > 1 || normalizedCoord.y < 0)
            {
                SetEdgePanTimer(false);
                _edgePanCurrentSpeedX = 0;
                _edgePanCurrentSpeedZ = 0;
                
                return dir;
            }
            
            // In other scenes all three rates stay zero, so the edges produce no speed.
            if (_sceneLoader.Current == SceneType.Adventure)
            {
                maxSpeed = _edgePanAdventureMaxSpeed;
                accelerating = _edgePanAdventureAcceleration;
                deceleration = _edgePanAdventureDeceleration;
            }
            else if (_sceneLoader.Current == SceneType.Battle && _clientSettings.Debug.EnableBattleInteractiveCamera)
            {
                maxSpeed = _edgePanBattleMaxSpeed;
                accelerating = _edgePanBattleAcceleration;
                deceleration = _edgePanBattleDeceleration;
            }

            if (normalizedCoord.x <= _edgePanFidelity)
            {
                SetEdgePanTimer(true);
                
                settingsViewChange = true;
                // Speed grows only while under the cap and once the delay has run out. The cap is
                // checked before adding, so speed can pass it by one step. In adventure it reaches
                // 0.3 after about 1.5 s.
                if (_edgePanCurrentSpeedX > -maxSpeed && _edgePanTimer < 0f)
                {
                    // Reversing direction first flips and halves the speed left from the opposite
                    // edge; for example, 0.2 becomes -0.1 before accelerating.
                    if (_edgePanCurrentSpeedX > 0)
                    {
                        _edgePanCurrentSpeedX = (-_edgePanCurrentSpeedX * 0.5f);
                    }
                    
                    // Speed is built on its magnitude and then negated, keeping the sign toward
                    // the left edge.
                    _edgePanCurrentSpeedX = - Accelerate(Mathf.Abs(_edgePanCurrentSpeedX), accelerating);
                    dir.x += _edgePanCurrentSpeedX;
                }
            }
            else if (normalizedCoord.x >= 1 - _edgePanFidelity)
            {
                SetEdgePanTimer(true);

                settingsViewChange = true;
                if (_edgePanCurrentSpeedX < maxSpeed && _edgePanTimer < 0f)
                {
                    if (_edgePanCurrentSpeedX < 0)
                    {
                        _edgePanCurrentSpeedX = (-_edgePanCurrentSpeedX * 0.5f);
                    }

                    _edgePanCurrentSpeedX = Accelerate(_edgePanCurrentSpeedX, accelerating);
                    dir.x += _edgePanCurrentSpeedX;
                }
            }
            
            // Viewport y maps to world z; the bottom edge pans toward negative z.
            if (normalizedCoord.y <= _edgePanFidelity)
            {
                SetEdgePanTimer(true);
                
                settingsViewChange = true;
                if (_edgePanCurrentSpeedZ > -maxSpeed && _edgePanTimer < 0f)
                {
                    if (_edgePanCurrentSpeedZ > 0)
                    {
                        _edgePanCurrentSpeedZ = (-_edgePanCurrentSpeedZ * 0.5f);
                    }
                    
                    _edgePanCurrentSpeedZ = - Accelerate(Mathf.Abs(_edgePanCurrentSpeedZ), accelerating);
                    dir.z += _edgePanCurrentSpeedZ;
                }
            }
            else if (normalizedCoord.y >= 1 - _edgePanFidelity)
            {
                SetEdgePanTimer(true);

                settingsViewChange = true;
                if (_edgePanCurrentSpeedZ < maxSpeed && _edgePanTimer < 0f)
                {
                    if (_edgePanCurrentSpeedZ < 0)
                    {
                        _edgePanCurrentSpeedZ = (-_edgePanCurrentSpeedZ * 0.5f);
                    }
                    
                    _edgePanCurrentSpeedZ = Accelerate(_edgePanCurrentSpeedZ, accelerating);
                    dir.z += _edgePanCurrentSpeedZ;
                }
            }

            // Away from every edge, the delay resets and speed decays. The returned offset carries
            // the decayed speed, so the view drifts briefly after the cursor leaves an edge. While
            // at an edge, the delay instead counts down by frame time.
            if (!settingsViewChange)
            {
                SetEdgePanTimer(false);

                if (_edgePanCurrentSpeedX != 0)
                {
                    _edgePanCurrentSpeedX = Decelerate(_edgePanCurrentSpeedX, deceleration);
                }

                if (_edgePanCurrentSpeedZ != 0)
                {
                    _edgePanCurrentSpeedZ = Decelerate(_edgePanCurrentSpeedZ, deceleration);
                }

                dir = new Vector3(_edgePanCurrentSpeedX, 0, _edgePanCurrentSpeedZ);
            }
            else _edgePanTimer -= Time.deltaTime;

            return dir;
        }

        /// <summary>
        /// Linear gain per second, scaled by frame time.
        /// </summary>
        private float Accelerate(float currentSpeed, float acceleration)
        {
            return currentSpeed + acceleration * Time.deltaTime;
        }

        /// <summary>
        /// Moves speed toward zero by one step of deceleration times frame time, and returns zero
        /// once within one step, so it never overshoots. For example, 0.3 at 0.5 per second loses
        /// about 0.0083 per frame at 60 fps and stops after about 0.6 s.
        /// </summary>
        private float Decelerate(float currentSpeed, float deceleration)
        {
            if (currentSpeed < -deceleration * Time.deltaTime)
            {
                return currentSpeed + deceleration * Time.deltaTime;
            }
            if (currentSpeed > deceleration * Time.deltaTime)
            {
                return currentSpeed - deceleration * Time.deltaTime;
            }

            return 0;
        }

        /// <summary>
        /// Starts the delay only when the cursor moves onto an edge and clears it when the cursor
        /// leaves. Repeated calls, including two in a corner, do not restart it.
        /// </summary>
        private void SetEdgePanTimer(bool onEdge)
        {
            if (!_onEdge & onEdge)
            {
                _onEdge = true;
                _edgePanTimer = _edgePanDelay;
            }
            if (_onEdge && !onEdge)
            {
                _onEdge = false;
                _edgePanTimer = 0;
            }
        }
        /// <summary>
        /// Each pan-and-move frame does nothing while locked by the subclass or the trailer toggle,
        /// or in battle without the debug setting. Otherwise stick input is always added, followed
        /// by either edge panning or the drag and glide-out velocity.
        /// </summary>
        private void HandlePanAndMoveUpdate()
        {
	        if (_isLocked)
	        {
		        return;
	        }

	        if (_isTrailerLocked)
	        {
		        return;
	        }
	        
	        if (_sceneLoader.Current == SceneType.Battle && !_clientSettings.Debug.EnableBattleInteractiveCamera)
	        {
                return;
	        }

	        var axisInput = GetAxisInput();
	        var position = _settings.CameraRigTransform.Position + axisInput;
            
            var edgePan = new Vector3(0,0,0); 
            // Edge panning needs both the client setting and a mouse device.
            if (_clientSettings.EdgePannig && Mouse.current != null)
                edgePan = GetEdgePanDirection(Mouse.current.position.ReadValue());

            if (edgePan.x != 0 || edgePan.z != 0 
                               && !(_inputManager.Screen.Primary.IsPanning || _inputManager.Screen.Tertiary.IsPanning))
            {
                position += edgePan;
            }
            else
            {
	            // Only apply OnScreenPanning when not already applying PostPanning
	            if ((_inputManager.Screen.Primary.IsPanning && !_inputManager.Screen.Primary.WasActivatedOverUI)
	                || (_inputManager.Screen.Tertiary.IsPanning && !_inputManager.Screen.Tertiary.WasActivatedOverUI))
	            {
		            UpdatePanning();
	            }
	            else
	            {
		            // A drag that began over UI does not pan; it is treated like no drag, so the
		            // last drag velocity keeps gliding out.
		            UpdatePostPanning();
	            }

	            // During a drag this is the full pointer delta in world units, so the ground
	            // follows the pointer.
	            position += _currentWorldPanVelocity;
            }

            SetPosition(position);
        }

        /// <summary>
        /// Fades the pan offset from the last drag velocity to zero over 0.4 s; 0.1 s in, it is at
        /// 75%. Once the timer is full, the velocity stays zero until the next drag resets the
        /// timer.
        /// </summary>
        private void UpdatePostPanning()
        {
            if (_panDropOffTimer < _panVelocityDropOffTime)
            {
                _panDropOffTimer += Time.deltaTime;
                _panDropOffTimer = Mathf.Clamp(_panDropOffTimer, 0f, _panVelocityDropOffTime);

                var progress = _panDropOffTimer / _panVelocityDropOffTime;
                _currentWorldPanVelocity = Vector3.Lerp(_endWorldPanVelocity, Vector3.zero, progress);

                if (_panDropOffTimer >= _panVelocityDropOffTime)
                {
                    _panningEnded = true;
                }
            }
            else if (_panningEnded)
            {
                _panningEnded = false;
            }
        }

        /// <summary>
        /// Projects the rig to screen, offsets it by the primary pointer delta, projects back, and
        /// takes the flattened difference. The result points against the drag, which makes the
        /// ground follow the pointer.
        /// </summary>
        private void UpdatePanning()
        {
	        if (_enableDragging == false)
	        {
		        return;
	        }

	        // A zero MinSpeed in the current settings turns drag panning off for that input mode.
	        if (_currentCameraSettings.MinSpeed == 0)
	        {
		        return;
	        }

	        var camera = Camera;
	        var pointerDelta = _inputManager.Screen.Primary.Delta;
            var screenDelta = new Vector3(pointerDelta.x, pointerDelta.y, 0);

            var position = camera.WorldToScreenPoint(_settings.CameraRigTransform.Position);
            var newPosition = camera.ScreenToWorldPoint(position + screenDelta);

            _currentWorldPanVelocity = _settings.CameraRigTransform.Position - newPosition;
            _currentWorldPanVelocity.y = 0;


            // Restarts the glide-out so that it begins when the drag ends.
            _panDropOffTimer = 0;

            if (_currentWorldPanVelocity != Vector3.zero)
            {
	            // Scales the offset to a 60 fps frame and clamps each axis to 0.2; for example,
	            // 0.3 at 30 fps becomes 0.6, then 0.2.
	            var timeScaleFactor = Time.deltaTime / (1f / 60f);
                var velocityVector = _currentWorldPanVelocity * timeScaleFactor;

                _endWorldPanVelocity.x = Mathf.Clamp(velocityVector.x, -_maxDropoffVelocity, _maxDropoffVelocity);
                _endWorldPanVelocity.z = Mathf.Clamp(velocityVector.z, -_maxDropoffVelocity, _maxDropoffVelocity);
            }
            else
            {
                _endWorldPanVelocity = Vector3.zero;
                _currentWorldPanVelocity = Vector3.zero;
            }
        }

	    private Vector3 GetAxisInput()
	    {
		    var cameraInput = _inputManager.GetStick(this, InputActions.Camera.MoveCamera);

			// Exponential smoothing keeps 75% of the old value each frame; a full tilt from rest
			// reads 0.25, 0.44 and 0.58 over three frames.
			_stickInput =  _stickInput * 0.75f + cameraInput * 0.25f;
			
		    _isMoving = true;
		    // Below the dead zone on both axes the stick counts as released, which also resets the
		    // acceleration timer below.
		    if (_stickInput.x < _edgePanFidelity && _stickInput.x > -_edgePanFidelity && _stickInput.y < _edgePanFidelity && _stickInput.y > -_edgePanFidelity)
		    {
			    _stickInput = Vector2.zero;
			    _isMoving = false;
		    }
		    
            var vector = new Vector3(_stickInput.x, 0, _stickInput.y);

            // Speed lies between the settings' min and max, chosen by gamepad sensitivity; a max
            // below min is raised to min.
            var min = _currentCameraSettings.MinSpeed;
            var max = Mathf.Max(_currentCameraSettings.MaxSpeed, min);
            var acceleration = Mathf.Lerp(min, max, _clientSettings.Gamepad.CameraSensitivity);

            if (_inputManager.CurrentGamepadType == GamepadType.JoyCon)
            {
                acceleration *= _currentCameraSettings.JoyConSpeedModifier;
            }

            // While the stick is held, speed ramps from PanStartSpeedScale to full over
            // PanAccelerationTime, shaped by the curve; a zero or negative time skips the ramp.
            if (_currentCameraSettings.UsePanAcceleration && _isMoving && _clientSettings.Gamepad.CameraAcceleration)
            {
                _currentPanTimer += _time.DeltaTime;
                var subAcceleration = _currentCameraSettings.PanAccelerationTime > 0 ? Mathf.Clamp01(_currentPanTimer / _currentCameraSettings.PanAccelerationTime) : 1;
                subAcceleration = _currentCameraSettings.PanAccelerationCurve.Evaluate(subAcceleration);
                acceleration *= Mathf.Lerp(_currentCameraSettings.PanStartSpeedScale, 1, subAcceleration);
            }
            else
            {
                _currentPanTimer = 0;
            }

            vector *= acceleration;

            // Half of the speed is scaled by how much ground the view spans, so panning is faster
            // when zoomed out. At a corner distance of 20 the factor is 1.5, giving 1.25 times the
            // speed overall.
            var distanceScaled = vector * (GetCornerDistance() * .075f);

            vector = Vector3.Lerp(vector, distanceScaled, .5f);

            vector.x += fixedPanning.x;
            vector.z += fixedPanning.y;

            // Turns the per-second speed, fixed panning included, into this frame's offset.
            vector *= _time.DeltaTime;

		    return vector;
	    }

	    /// <summary>
	    /// Clears the smoothed stick so that a return to pan-and-move starts from rest.
	    /// </summary>
	    private void PanAndMoveExit()
	    {
		    _stickInput = default;
        }

        /// <summary>
        /// Binds the settings and the allowZoom flag only for T, then binds T as a single non-lazy
        /// instance under all its interfaces. It is therefore created at container start and
        /// receives LateTick and Dispose.
        /// </summary>
        public static void Install<T>(DiContainer container, bool allowZoom, Settings settings)
            where T : AbstractCameraController
        {
            container.Bind<Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<T>();
            container.Bind<bool>().FromInstance(allowZoom).AsSingle().WhenInjectedInto<T>();

            container.BindInterfacesAndSelfTo<T>().AsSingle().NonLazy();
        }

        public ICamera Camera => _cameraLookup.GetBrainCamera();
        
        /// <summary>
        /// Measures from the world origin to the camera, not from the ground beneath it.
        /// </summary>
        public float GetDistanceFromGround()
        {
	        return Vector3.Distance(Vector3.zero, Camera.Position);
        }
        
        public bool IsMoving => _isMoving;

        /// <summary>
        /// Ground span of the view: the distance between the points where the bottom-left and
        /// top-right viewport rays meet the ground plane.
        /// </summary>
        public float GetCornerDistance()
        {
            var camera = _cameraLookup.GetBrainCamera();
            
            var bottomLeft = camera.ViewportPointToRay(Vector2.zero);
            _plane.Raycast(bottomLeft, out var bottomLeftValue);

            var topRight = camera.ViewportPointToRay(Vector2.one);
            _plane.Raycast(topRight, out var topRightValue);

            return Vector3.Distance(bottomLeft.origin + bottomLeft.direction * bottomLeftValue, topRight.origin + topRight.direction * topRightValue);
        }

        /// <summary>
        /// Each axis gives 1 at the view centre, 0 at the edges and a negative value outside; for
        /// example, viewport x 0.25 gives 0.5.
        /// </summary>
        public Vector2 GetDistanceFromEdge(Vector3 worldPoint)
        {
            var brain = _cameraLookup.GetBrainCamera();
            var viewPortPoint = brain.WorldToViewportPoint(worldPoint);

            return new Vector2(
                1 - Mathf.Abs(viewPortPoint.x * 2 - 1),
                1 - Mathf.Abs(viewPortPoint.y * 2 - 1)
            );
        }

        public bool IsInsideView(Vector3 worldPoint)
        {
            var distances = GetDistanceFromEdge(worldPoint);
            return distances.x > 0 && distances.y > 0;
        }


        /// <summary>
        /// Wraps the string in a focus-point identifier before fading; any direction other than in
        /// or out throws.
        /// </summary>
        public void StartFade(FadeDirection direction, float duration, string cameraIdentifier)
        {
            var identitier = new CameraFocusPointIdentifier
            {
	            reference = cameraIdentifier,
            };

            switch (direction)
            {
                case FadeDirection.FadeIn:
                    FadeIn(duration, identitier);
                    break;
                case FadeDirection.FadeOut:
                    FadeOut(duration, identitier);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// Zoom is only forwarded to the assigned handlers; with no handler assigned, SetZoom and
        /// SetAutoZoom do nothing.
        /// </summary>
        public Action<float> OnZoomSet { get; set; }

        public Action<float> OnAutoZoomSet { get; set; }

        public void SetZoom(float time)
        {
            OnZoomSet?.Invoke(time);
        }

        public void SetAutoZoom(float delta)
        {
            OnAutoZoomSet?.Invoke(delta);
        }

        /// <summary>
        /// Hides the HUD, holds the command waiter for the fade time, and snaps to the focus point
        /// once the screen is dark.
        /// </summary>
        void FadeOut(float duration, CameraFocusPointIdentifier cameraIdentifier)
        {
            HideHud();
            var time = Camera.StartFade(FadeDirection.FadeOut, duration);
	        _commandWaiter?.Wait(time);
	        _taskProcessor
		        .Delay(time, _time)
		        .Wait(() => { SnapToCameraIdentifier(cameraIdentifier); });
        }

        /// <summary>
        /// Waits 0.1 s, then starts the fade, holds the command waiter and snaps at once, so the
        /// view is already on the focus point as the screen clears.
        /// </summary>
        void FadeIn(float duration, CameraFocusPointIdentifier cameraIdentifier)
        {
            HideHud();
            _taskProcessor
	            .Delay(0.1f, _time).Wait(
		            () =>
		            {
			            var time = Camera.StartFade(FadeDirection.FadeIn, duration);
			            _commandWaiter?.Wait(time);
			            SnapToCameraIdentifier(cameraIdentifier);
		            }
	            );
        }

        /// <summary>
        /// These hooks do nothing by default and are meant for subclasses to override.
        /// </summary>
        protected virtual void SnapToCameraIdentifier(CameraFocusPointIdentifier identifier)
        {
        }

        protected virtual void HideHud()
        {
        }

        protected virtual void ShowHud()
        {
        }
        
        /// <summary>
        /// PanAndMove is the resting state that both the glide and the snap end in.
        /// </summary>
        private enum State
        {
            PanAndMove,
            MoveToTarget,
            MoveToTargetForced,
            SnapToPosition,
        }
    }
}
