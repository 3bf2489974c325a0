/*
 * Drives the camera zoom each frame. Input from the gamepad axis, the mouse scroll or the input
 * manager's zoom callback becomes a per-frame delta. That delta is eased into a normalized zoom
 * time clamped to 0..1. When the time moves, a CameraZoomCurve built from an angle set chosen by
 * screen aspect is evaluated. Its result is applied to the stick, swivel, virtual camera lens,
 * depth of field, fog, sky, curved world and a global shader length. Injections are optional:
 * without client settings the serialized debug settings are read, and without an input manager the
 * mouse scroll is polled directly.
 */
using Cinemachine;
using Cinemachine.PostFX;
using Fennelia.Cartography;
using Fennelia.Sound;
using SongsOfConquest.Client;
using SongsOfConquest.Client.ConfigAndSettings;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Zenject;

namespace SongsOfConquest.Utilities
{
	public class CameraZoomer : MonoBehaviour
	{
		/// <summary>
		/// These are lerp factors per second, multiplied by smoothDeltaTime and clamped to 1. For
		/// example, at 60 fps ActiveEase gives 16/60 ≈ 0.27 of the remaining gap per frame.
		/// </summary>
		const float ActiveEase = 16;
		const float PassiveEase = 12;
		const float SecondaryEase = 12;
		/// <summary>
		/// Passed straight to the CameraZoomCurve constructor.
		/// </summary>
		const bool NormalizeDistanceCurve = false;

		[Header("Settings")]
		[SerializeField]
		int _tileSize = 32;

		[Header("Children")]
		[SerializeField]
		CinemachineVirtualCamera _virtualCamera;
		[SerializeField]
		Transform _swivel;
		[SerializeField]
		Transform _stick;
		[SerializeField]
		CinemachineVolumeSettings _dofVolume;

		[Header("Angles")]
		[SerializeField]
		CameraZoomAngle[] _angles;
		[SerializeField]
		CameraZoomAngle[] _ultraWideAngles;
		[SerializeField]
		CameraZoomAngle[] _superUltraWideAngles;
		[SerializeField]
		CameraZoomAngle[] _debugSuffixAngles;
		[SerializeField]
		VolumeProfile _zoomVolumeProfile;
		[SerializeField]
		AnimationCurve _easingCurve;
		[SerializeField]
		bool _enableCurvedWorld;

		[Header("Sky")]
		[SerializeField]
		SkyInstaller _skyInstaller;

		[Header("Debug")]
		[SerializeField]
		DebugZoomSettings _zoomSettings;

		[InjectOptional]
		IClientSettings _clientSettings;
		[InjectOptional]
		IInputManager _inputManager;
		[InjectOptional]
		ISoundManager _soundManager;
		[InjectOptional]
		ISceneLoader _sceneLoader;
		[InjectOptional]
		ICameraController _cameraController;
		[InjectOptional]
		IFrameRateManager _frameRateManager;
		[InjectOptional]
		ICameraDebugController _cameraDebugController;

		public static Action OnZoomChanged;
		public static Action<float> OnZoomCloseup;

		UnityEngine.Rendering.Universal.DepthOfField _depthOfField;
		float _defaultFocusDistance;
		float _defaultFocalLength;
		float _defaultAperture;

		CameraZoomCurve _zoomCurve;
		CameraParameterReporter _parameterReporter;

		/// <summary>
		/// _wantedTime is the target zoom time and _currentTime chases it, both in 0..1.
		/// _wantedDelta is this frame's input and is reset after each Refresh. _currentDelta is its
		/// eased form. _autoDelta, set by the debug controller, is added every frame until changed.
		/// </summary>
		float _wantedTime;
		float _currentTime;
		float _wantedDelta;
		float _currentDelta;
		float _autoDelta;
		/// <summary>
		/// Set in Start from the transform's z, then added to the curved world start and stop
		/// distances.
		/// </summary>
		float _curvatureOffset;

		bool _enableZoom = true;
		bool _useStandardInput;
		bool _isPointerOverGameObject;

		int _currentZoomDebugLevel;

		float _latestCameraRotationX;
		float _latestCameraPositionY;

		Camera _mainCamera;

		bool _isUsingDebugAngle;

		public bool EnableZoom
		{
			get => _enableZoom;
			// Enabling jumps the current time to 1. Refresh then eases it back toward the wanted
			// time.
			set
			{
				_enableZoom = value;
				if (_enableZoom)
					_currentTime = 1;
			}
		}

		/// <summary>
		/// Falls back to the serialized debug settings when no client settings were injected.
		/// </summary>
		IZoomSettings settings => _clientSettings?.ZoomSettings ?? _zoomSettings;

		void Start()
		{
			_curvatureOffset = transform.position.z;
		}

		[Inject]
		void Initialize()
		{
			if (_clientSettings != null)
			{
				_clientSettings.OnSettingsChanged += HandleClientSettingsChanged;
				HandleClientSettingsChanged();
			}

			if (_sceneLoader != null)
				_sceneLoader.OnSceneLoadCompleted += RefreshAdventureDefaultZoom;
		}

		bool _hasFocus = true;
		void OnApplicationFocus(bool hasFocus)
		{
			_hasFocus = hasFocus;
		}

		static readonly int CameraLength = Shader.PropertyToID("_CameraLength");
		void OnEnable()
		{
			RecreateCurve();
			// RecreateCurve must run first because DefaultTime is read from the freshly built
			// curve.
			_currentTime = _wantedTime = _zoomCurve.DefaultTime;

			RefreshAdventureDefaultZoom();

			if (_zoomVolumeProfile != null)
			{
				// The profile's initial depth of field values are kept so OnDisable can restore
				// them after Refresh has overwritten them.
				_zoomVolumeProfile.TryGet(out _depthOfField);

				_defaultFocusDistance = _depthOfField.focusDistance.value;
				_defaultFocalLength = _depthOfField.focalLength.value;
				_defaultAperture = _depthOfField.aperture.value;
			}

			_inputManager?.AddInputCallback(
				InputLevel.Global,
				new AxisCallback(InputActions.Camera.Zoom, HandleZoom));
			_inputManager?.AddInputCallback(
				InputLevel.Global,
				InputActions.Camera.ResetZoom,
				RefreshAdventureDefaultZoom);
			// These calls are skipped when no input manager was injected, and standard input is
			// used instead.
			_inputManager?.RegisterAsButtonPoller(this);

			// When no input manager was injected, Refresh reads the mouse scroll itself.
			_useStandardInput = _inputManager == null;
			_mainCamera = Camera.main;

			if (_soundManager != null)
				_parameterReporter = new CameraParameterReporter(_soundManager);

			if (_cameraDebugController != null)
			{
				_cameraDebugController.OnZoomSet += HandleZoomSet;
				_cameraDebugController.OnAutoZoomSet += HandleAutoZoomSet;
			}
		}

		/// <summary>
		/// Chooses the angles by aspect ratio. About 1.78 (16:9) uses the default set, about 2.33
		/// (21:9) the ultra-wide set, and about 3.56 (32:9) the super ultra-wide set. An empty
		/// specialized set falls back to the next one down. Debug suffix angles are appended at the
		/// far end when extra zoom-out is enabled.
		/// </summary>
		void RecreateCurve()
		{
			if (!Application.isPlaying)
				return;

			var aspect = Camera.main != null ? Camera.main.aspect : 16f/9f;
			var angles = new System.Collections.Generic.List<CameraZoomAngle>();
			if (aspect > 3 && _superUltraWideAngles.Length > 0)
			{
				angles.AddRange(_superUltraWideAngles);
			}
			else if (aspect > 2 && _ultraWideAngles.Length > 0)
			{
				angles.AddRange(_ultraWideAngles);
			}
			else
			{
				angles.AddRange(_angles);
			}
			if (_clientSettings != null && _clientSettings.Debug.EnableExtraZoomOutInAdventure)
			{
				angles.AddRange(_debugSuffixAngles);
			}
			_zoomCurve = new CameraZoomCurve(angles.ToArray(), _tileSize, _easingCurve, NormalizeDistanceCurve);
		}

		/// <summary>
		/// Each call jumps to the next evenly spaced time and then advances the level, wrapping
		/// around. With 4 angles the step is 0.25, so successive calls give 0, 0.25, 0.5, 0.75,
		/// then 0 again.
		/// </summary>
		public void ToggleZoomDebug()
		{
			var step = 1f / _angles.Length;
			_currentDelta = _wantedDelta = 0f;
			_currentTime = _wantedTime = _currentZoomDebugLevel * step;

			_currentZoomDebugLevel++;
			if (_currentZoomDebugLevel >= _angles.Length)
				_currentZoomDebugLevel = 0;
		}

		public void ForceUpdateZoom()
		{
			// Since zoom time lies in 0..1, a last drawn time of -1 always differs by more than
			// the redraw threshold and forces a full redraw.
			_lastDrawnTime = -1;
			Refresh();
		}

		void OnDisable()
		{
			if (_depthOfField != null)
			{
				_depthOfField.focusDistance.value = _defaultFocusDistance;
				_depthOfField.focalLength.value = _defaultFocalLength;
				_depthOfField.aperture.value = _defaultAperture;
			}

			_inputManager?.Unregister(this);

			if (_cameraDebugController != null)
			{
				_cameraDebugController.OnZoomSet -= HandleZoomSet;
				_cameraDebugController.OnAutoZoomSet -= HandleAutoZoomSet;
			}
		}

		void OnDestroy()
		{
			if (_clientSettings != null)
				_clientSettings.OnSettingsChanged -= HandleClientSettingsChanged;

			if (_sceneLoader != null)
				_sceneLoader.OnSceneLoadCompleted -= RefreshAdventureDefaultZoom;
		}

		void HandleZoomSet(float time)
		{
			_currentTime = time;
			_wantedTime = time;
		}

		void HandleAutoZoomSet(float delta)
		{
			_autoDelta = delta;
		}

		/// <summary>
		/// The curve is rebuilt only when the extra zoom-out flag has actually changed, not on
		/// every settings change.
		/// </summary>
		void HandleClientSettingsChanged()
		{
			_dofVolume.enabled = _clientSettings.EnableDOF;

			if (_isUsingDebugAngle != _clientSettings.Debug.EnableExtraZoomOutInAdventure)
			{
				_isUsingDebugAngle = _clientSettings.Debug.EnableExtraZoomOutInAdventure;
				RecreateCurve();
			}

			RefreshAdventureDefaultZoom();
		}

		/// <summary>
		/// A default zoom is applied only in the adventure scene, in gamepad mode, and when a
		/// default zoom is configured.
		/// </summary>
		void RefreshAdventureDefaultZoom()
		{
			if (_sceneLoader == null || _sceneLoader.Current != SceneType.Adventure)
			{
				return;
			}

			if(_inputManager?.CurrentInputMode != InputMode.Gamepad)
			{
				return;
			}

			var gamepadDefaultZoom = settings.GamepadAdventureDefaultZoom;
			if (gamepadDefaultZoom == null)
			{
				return;
			}

			SetZoomLevel(gamepadDefaultZoom.Value);
		}

		/// <summary>
		/// Zeroing both deltas drops any leftover momentum, and resetting the last drawn time
		/// forces the next Refresh to redraw.
		/// </summary>
		public void SetZoomLevel(float zoomPercentage)
		{
			_currentDelta = _wantedDelta = 0f;
			_currentTime = _wantedTime = zoomPercentage;
			_lastDrawnTime = -1;
		}

		void HandleZoom(float value)
		{
			// In gamepad mode the zoom axis is polled in Refresh instead, so this callback ignores
			// it.
			if (_inputManager?.CurrentInputMode == InputMode.Gamepad)
			{
				return;
			}

			if (_isPointerOverGameObject)
				return;

			_wantedDelta = CalculateWantedZoomDelta(value);
		}

		float CalculateWantedZoomDelta(float zoomValue)
		{
			// Returns no zoom in battle unless the battle interactive camera is enabled, and
			// whenever the application lacks focus.
			if ((_clientSettings != null && !_clientSettings.Debug.EnableBattleInteractiveCamera &&
				_sceneLoader?.Current == SceneType.Battle) || !_hasFocus)
				return 0f;

			var sensitivity = settings.Sensitivity;
			// Example: scroll value 3 with sensitivity 0.1, not inverted, clamps to 1 and gives
			// -0.1. A positive scroll therefore lowers the zoom time unless Invert is set.
			return math.clamp(zoomValue, -1f, 1f) * sensitivity * (settings.Invert ? 1 : -1);
		}

		void LateUpdate()
		{
			Refresh();
			ReportCameraZoomChanged();
		}

		void ReportCameraZoomChanged()
		{
			var cam = _cameraController != null && _cameraController.Camera != null ?
				_cameraController.Camera.GetUnityCamera() : _mainCamera;
			if (cam == null)
				return;

			var trans = cam.transform;
			var xRotation = trans.rotation.eulerAngles.x;
			var yPosition = trans.localPosition.y;

			// The 0.01 tolerance keeps OnZoomChanged from firing on negligible float changes in
			// pitch or height.
			if (Math.Abs(xRotation - _latestCameraRotationX) > 0.01f ||
				Math.Abs(yPosition - _latestCameraPositionY) > 0.01f)
			{
				_latestCameraRotationX = xRotation;
				_latestCameraPositionY = yPosition;

				OnZoomChanged?.Invoke();
			}
		}

		Plane _plane = new Plane(Vector3.up, Vector3.zero);
		float _lastDrawnTime = -1;
		void Refresh()
		{
			// Returns early while zoom is disabled or no EventSystem exists. In that case the
			// pointer state and input are not updated either.
			if (!EnableZoom || EventSystem.current == null)
				return;
			
			_isPointerOverGameObject = EventSystem.current.IsPointerOverGameObject();

			if (_inputManager?.CurrentInputMode == InputMode.Gamepad)
			{
				var value = _inputManager.GetAxis(this, InputActions.Camera.Zoom);
				_wantedDelta = CalculateWantedZoomDelta(value);
			}
			if (_useStandardInput)
			{
				HandleZoom(Mouse.current.scroll.ReadValue().y);
			}

			// Example: with no input this frame, PassiveEase at 60 fps moves _currentDelta 0.2 of
			// the way toward zero. A delta of 0.1 becomes 0.08.
			var ease = Mathf.Abs(_wantedDelta) > 0
				? ActiveEase
				: PassiveEase;
			_currentDelta = Mathf.Lerp(_currentDelta, _wantedDelta, Mathf.Clamp(Time.smoothDeltaTime * ease, 0, 1));
			_wantedDelta = 0;

			// Momentum is cut at either end of the curve, so the wanted time does not keep
			// pressing against the clamp.
			if (_currentTime < 0.001f && _currentDelta < 0 ||
				_currentTime > 0.999f && _currentDelta > 0)
				_currentDelta = 0;

			if (Mathf.Abs(_currentDelta) > 0.001f)
				_frameRateManager?.RequestHigherFrameRate(0);

			// The auto delta applies every frame, even when there is no input.
			_wantedTime += _currentDelta + _autoDelta;
			_wantedTime = Mathf.Clamp(_wantedTime, 0, 1);

			var secondaryEase = Mathf.Clamp(Time.smoothDeltaTime * SecondaryEase, 0, 1);
			_currentTime = Mathf.Lerp(_currentTime, _wantedTime, secondaryEase);
			_currentTime = Mathf.Clamp(_currentTime, 0, 1);

			// The curve is evaluated and applied only when the current time moved more than 0.0001
			// since the last draw.
			var redraw = Mathf.Abs(_currentTime - _lastDrawnTime) > 0.0001f;
			_lastDrawnTime = _currentTime;
			if (!redraw)
				return;

			_zoomCurve.Recalculate();
			var evaluation = _zoomCurve.Evaluate(_currentTime);

			// Placing the stick back along its local z by the evaluated distance pulls the camera
			// away from the swivel pivot.
			_stick.localPosition = new Vector3(0, 0, -evaluation.distance);
			_swivel.localRotation = Quaternion.Euler(evaluation.angle, 0, 0);
			_swivel.localPosition = evaluation.offset;

			_virtualCamera.m_Lens.FieldOfView = evaluation.fov;
			_virtualCamera.m_Lens.NearClipPlane = evaluation.nearDistance;
			_virtualCamera.m_Lens.FarClipPlane = evaluation.farDistance;
			_virtualCamera.m_Lens.LensShift = evaluation.lensShift;

			if (_depthOfField != null)
			{
				_depthOfField.focusDistance.value = evaluation.depthOfField.x;
				_depthOfField.focalLength.value = evaluation.depthOfField.y;
				_depthOfField.aperture.value = evaluation.depthOfField.z;
			}

			RenderSettings.fog = evaluation.fogEnabled;
			if (RenderSettings.fog)
			{
				RenderSettings.fogStartDistance = evaluation.fogStartDistance;
				RenderSettings.fogEndDistance = evaluation.fogEndDistance;
			}

			if (_skyInstaller != null && evaluation.skyEnabled)
				_skyInstaller.settings.offset = evaluation.skyOffset;

			if (_enableCurvedWorld)
			{
				CurvedWorld.Update(new CurvedWorld.Settings
				{
					enable = true,
					start = evaluation.curvedWorld.x + _curvatureOffset,
					stop = evaluation.curvedWorld.y + _curvatureOffset,
					curve = evaluation.curvedWorld.z
				});
			}
			else
			{
				CurvedWorld.Enabled = false;
			}

			UpdateOutlineValues();

			_parameterReporter?.Report(_currentTime);

			// Gives 0 at or beyond the default time and rises to 1 at time 0. For example, with
			// DefaultTime 0.4 and current time 0.1 it gives 1 - 0.25 = 0.75.
			var distanceToDefaultPercentage = 1 - Mathf.Clamp01(_currentTime / _zoomCurve.DefaultTime);

			OnZoomCloseup?.Invoke(distanceToDefaultPercentage);
		}

		void UpdateOutlineValues()
		{
			if (Camera.main == null)
				return;

			// Casts from the camera position through the viewport centre onto the y = 0 plane. The
			// hit distance is scaled by 100/19 and clamped to 0..400, so a distance of 38 gives
			// 200.
			var ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
			ray.origin = Camera.main.transform.position;
			_plane.Raycast(ray, out var distance);

			distance /= 19f;
			distance *= 100f;
			distance = Mathf.Clamp(distance, 0f, 400f);

			Shader.SetGlobalFloat(CameraLength, distance);
		}

		/// <summary>
		/// Inspector-editable zoom settings, read through the settings property when no client
		/// settings were injected.
		/// </summary>
		[Serializable]
		struct DebugZoomSettings : IZoomSettings
		{
			[SerializeField]
			float _sensitivity;
			[SerializeField]
			float _activeEase;
			[SerializeField]
			float _passiveEase;
			[SerializeField]
			float _secondaryEase;
			[SerializeField]
			bool _normalizeDistanceCurve;
			[SerializeField]
			bool _invert;

			[SerializeField]
			bool _useDefaultTime;
			[SerializeField]
			float _defaultTime;

			public Action OnSettingsChanged { get; set; }
			public float Sensitivity { get => _sensitivity; set => _sensitivity = value; }
			public float ActiveEase { get => _activeEase; set => _activeEase = value; }
			public float PassiveEase { get => _passiveEase; set => _passiveEase = value; }
			public float SecondaryEase { get => _secondaryEase; set => _secondaryEase = value; }
			public bool NormalizeDistanceCurve { get => _normalizeDistanceCurve; set => _normalizeDistanceCurve = value; }
			public bool Invert { get => _invert; set => _invert = value; }
			/// <summary>
			/// Returns null unless the flag is set. Setting null clears the flag but leaves the
			/// previous _defaultTime in place.
			/// </summary>
			public float? GamepadAdventureDefaultZoom
			{
				get
				{
					if (!_useDefaultTime)
						return null;
					return _defaultTime;
				}
				set
				{
					_useDefaultTime = value.HasValue;
					if(value.HasValue)
						_defaultTime = value.Value;
				}
			}

		}
	}
}
