/*
 * Turns a button press into a hold-to-confirm action: a callback fires only after the bound input
 * has been held long enough, shown by filling a circle image, with an optional scale punch before
 * the callback. The component runs in one of two modes, and only one at a time. In one, code calls
 * RegisterInput with an action and a callback. In the other, a serialized UIButton is wired up in
 * OnEnable so that holding runs the button's handlers. Each frame Update syncs state with the
 * button's interactability, asks the injected input manager whether the key is held, advances or
 * drains the hold timer, and fires when the timer is full.
 */
using System;
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
	public class HoldToSubmit : MonoBehaviour
	{
		/// <summary>
		/// Maps the serialized speed to hold seconds; for example Slow needs the key held for 1.0
		/// s, about 60 Update frames at 60 frames per second. Any value outside the three members
		/// throws.
		/// </summary>
		private static float SpeedToFloat(Speed speed)
		{
			return speed switch
			{
				Speed.Normal   => 0.5f,
				Speed.Slow     => 1.0f,
				Speed.VerySlow => 1.5f,
				_              => throw new ArgumentOutOfRangeException(nameof(speed), speed, null),
			};
		}

		private enum Speed
		{
			Normal,
			Slow,
			VerySlow,
		}

		/// <summary>
		/// Holding is set while the key counts as held, and SuccessAnimation covers the punch
		/// tween. UnregisterAfterAnimation marks an UnregisterInput call that arrived during the
		/// tween, so it runs once the tween completes. NonInteractable makes Update return early
		/// and keeps the icon hidden.
		/// </summary>
		private enum State
		{
			Idle,
			Holding,
			SuccessAnimation,
			UnregisterAfterAnimation,
			NonInteractable,
		}

		/// <summary>
		/// Records which mode is active; RegisterInput and OnEnable each throw rather than mix the
		/// two modes.
		/// </summary>
		private enum Usage
		{
			None,
			Registered,
			UIButton,
		}

		[SerializeField]
		[Tooltip("Which input modes should be handled by")]
		private InputModeMask _inputModes = InputModeMask.Keyboard;

		[SerializeField]
		[Tooltip("If True it can only be triggered while the button is selected.\nIf False it can be triggered while the button is Active.")]
		private bool _requireSelection = true;

		[SerializeField]
		private bool _disableConfirmVisuals = true;

		/// <summary>
		/// Read through SpeedToFloat on every Update, so a change takes effect on the next frame.
		/// </summary>
		[SerializeField]
		[Min(0.1f)]
		[Tooltip("How long Cancel needs to be held before exiting the menu.")]
		private Speed _holdDuration = Speed.Normal;

		/// <summary>
		/// A mode listed here fires on the first held frame, skipping both the timer and the punch.
		/// It also counts as handled even when it is absent from _inputModes.
		/// </summary>
		[SerializeField]
		[Tooltip("Which input modes should be handled but in instant instead of hold")]
		private InputModeMask _instantInputModes = InputModeMask.None;

		[SerializeField]
		private Image _timeCircle;

		[SerializeField]
		private InputIcon _inputIcon;

		[SerializeField]
		[Min(0.1f)]
		[Tooltip("The power of the scale \"punch\" once the circle is filled. It is added on top of the circle's local scale.")]
		private float _punchScale = 0.3f;

		[SerializeField]
		[Min(0.1f)]
		[Tooltip("The duration of the scaling once the circle is filled.")]
		private float _punchDuration = 0.3f;

		[SerializeField]
		[Min(0f)]
		[Tooltip("How long to wait after the circle has animated its scale before actually exiting the menu.")]
		private float _waitAfterPunch = 0.5f;

		[SerializeField]
		[Tooltip("If set will override the Submit button behaviour from click into trigger when held long enough.")]
		private UIButton _button;

		[SerializeField]
		[Tooltip("If set it will change the required held button into the InputAction\nNote that the button still needs to be selected by the user")]
		private Optional<InputActionField> _overrideGamepadKey;

		[SerializeField]
		private int _inputIconBindingIndex;

		[SerializeField]
		private bool _punchAnimation;

		[SerializeField]
		[Tooltip("Which transform should scale by the punch animation.")]
		private Transform _punchTransform;

		[Inject]
		private IInputManager _inputManager;

		private Usage _usage;

		/// <summary>
		/// Non-null only while the punch sequence exists, because its OnKill callback clears it.
		/// Update returns early while it plays, so the timer stays frozen.
		/// </summary>
		private Tween   _filledTween;
		private bool    _hasButton;
		private UIButton _currentButton;
		private Selectable _currentButtonSelectable;
		private State   _state;
		private float   _holdTimer;
		private bool _buttonIsSelected;

		/// <summary>
		/// Holds a press id that must not count as a hold. While the input manager still reports
		/// this id, Update treats the key as released; once the id differs, the field is cleared.
		/// It is set at registration and after each trigger, so a press already down, or the press
		/// that just fired, must end before a new hold starts.
		/// </summary>
		private int? _pressId;

		private Action           _toTrigger;
		private ActionReference? _inputAction;

		/// <summary>
		/// Enters callback mode and throws if either mode is already active, so UnregisterInput
		/// must run before registering again. With requireNewPressId false, a key already held at
		/// registration can start filling at once.
		/// </summary>
		public void RegisterInput(InputLevel inputLevel, ActionReference inputAction, Action toTrigger, bool requireNewPressId = true)
		{
			switch (_usage)
			{
				case Usage.Registered:
					throw new InvalidOperationException("Already has a registered callback from another RegisterInput call");
				case Usage.UIButton:
					var buttonName = _button != null ? _button.gameObject.name : "null";
					throw new InvalidOperationException("A UIButton is registered to this HoldToSubmit, UIButton = " + buttonName);
				case Usage.None:
					_usage = Usage.Registered;
					_inputAction = inputAction;
					_toTrigger = toTrigger;
					if (requireNewPressId)
						_pressId = _inputManager.GetKeyPressId(inputAction);
					_inputManager.RegisterAsButtonPoller(this, inputLevel);
					break;
				default:
					throw new InvalidOperationException($"Unsupported value {nameof(_usage)} = {_usage}");
			}
		}
		
		/// <summary>
		/// During the success animation this only marks the state; the tween's completion then
		/// invokes the callback and calls back here with true. Passing true, as OnDisable does,
		/// clears everything at once and kills the tween.
		/// </summary>
		public void UnregisterInput(bool disableSuccessfulAnimations = false)
		{
			if (!disableSuccessfulAnimations 
				&& _state is State.SuccessAnimation or State.UnregisterAfterAnimation)
			{
				_state = State.UnregisterAfterAnimation;
				return;
			}
			
			_holdTimer = 0f;
			_usage = Usage.None;
			_inputAction = null;
			_toTrigger = null;

			_timeCircle.fillAmount = 0f;
			_filledTween?.Kill();

			_inputManager.Unregister(this);
		}
		
		/// <summary>
		/// Button mode starts only when _button is set. The icon shows the override action with its
		/// binding index, or Confirm with index 0.
		/// </summary>
		private void OnEnable() 
		{
			_hasButton = _button != null;
			if (!_hasButton)
				return;
			
			switch (_usage)
			{
				case Usage.Registered:
					var buttonName = _button != null ? _button.gameObject.name : "null";
					throw new InvalidOperationException("HoldToSubmit has both a registered callback via RegisterInput and UIButton assigned to it, UIButton = " + buttonName);
				case Usage.None:
				case Usage.UIButton:
					// Copies the selected colour into the pressed colour, so a press looks the
					// same as the selected state.
					if (_disableConfirmVisuals)
					{
						var selectable = _button.GetSelectable();
						var colors = selectable.colors;
						colors.pressedColor = colors.selectedColor;
						selectable.colors = colors;
					}
					
					_currentButton = _button;
					_currentButtonSelectable = _button.GetSelectable();
					_usage = Usage.UIButton;
					_toTrigger = TriggerButton;
	   
					// Starting in NonInteractable makes Update ignore input until the selectable
					// becomes interactable.
					if (!_currentButtonSelectable.IsInteractable())
						_state = State.NonInteractable;

					var overrideInputIconIndex = 0;
					if (_overrideGamepadKey.HasValue())
					{
						_inputAction = _overrideGamepadKey.GetOrNull();
						overrideInputIconIndex = _inputIconBindingIndex;
					}
					else
						_inputAction = InputActions.UI.Confirm;

					_button.InterceptSubmit += InterceptButtonSubmit;
					_inputManager.RegisterAsButtonPoller(this, (InputLevel)13);
	    
					// The proxy delivers selection events; without it, _buttonIsSelected is only
					// set by the check below when the component is enabled.
					if (_requireSelection)
					{
						_buttonProxy = _button.gameObject.AddComponentIfMissing<UISelectionProxy>();
						_buttonProxy.OnSelect   += HandleButtonSelected;
						_buttonProxy.OnDeselect += HandleButtonDeselected;
					}

					_buttonIsSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == _button.GetSelectable().gameObject;
					if (_inputIcon != null)
					{
						_inputIcon.SetInputAction(_inputAction, overrideInputIconIndex);		
						_inputIcon.SetVisible(ShouldShowInputIcon(_buttonIsSelected));
					}
					
					break;
				default:
					throw new InvalidOperationException($"Unsupported value {nameof(_usage)} = {_usage}");
			}
		}

	    /// <summary>
	    /// Unregisters with true so that a running punch tween is killed and its pending callback
	    /// dropped. It then detaches every handler that OnEnable attached.
	    /// </summary>
	    private void OnDisable()
		{
			UnregisterInput(true);

			_buttonIsSelected = false;
			if (_currentButton != null)
			{
				_currentButton.InterceptSubmit -= InterceptButtonSubmit;
				_currentButton = null;
				_currentButtonSelectable = null;
			}

			if (_buttonProxy != null)
			{
				_buttonProxy.OnSelect   -= HandleButtonSelected;
				_buttonProxy.OnDeselect -= HandleButtonDeselected;
				_buttonProxy = null;
			}
		}

		/// <summary>
		/// Attached to the button's InterceptSubmit in OnEnable; it returns false for every button.
		/// </summary>
		private bool InterceptButtonSubmit(IUIButton button)
		{
			return false;
		}

		private void HandleButtonSelected(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData data)
		{
			_buttonIsSelected = true;
			if (_inputIcon != null)
			{
				_inputIcon.SetVisible(ShouldShowInputIcon(_buttonIsSelected));
			}
		}
		
		/// <summary>
		/// The hold timer resets on deselect only when selection is required, so moving focus away
		/// cancels a partial hold.
		/// </summary>
		private void HandleButtonDeselected(UISelectionProxy proxy, UnityEngine.EventSystems.BaseEventData data)
		{
			_buttonIsSelected = false;
			if (_requireSelection)
			{
				if (_inputIcon != null)
				{
					_inputIcon.SetVisible(ShouldShowInputIcon(_buttonIsSelected));
				}
				_holdTimer = 0f;
			}
		}

		/// <summary>
		/// The gamepad handler takes precedence: a button with both OnGamepadDown and OnClicked
		/// runs only OnGamepadDown.
		/// </summary>
		private void TriggerButton()
		{
			if (_button == null)
				return;
			
			var onAction = _button.OnGamepadDown ?? _button.OnClicked;
			onAction?.Invoke();
		}

		/// <summary>
		/// Reduces to "selection not required, or selected", and is never true while
		/// non-interactable; for example, requiring selection while not selected gives false.
		/// </summary>
		private bool ShouldShowInputIcon(bool buttonIsSelected)
		{
			return (!_requireSelection || (buttonIsSelected && _requireSelection))
			       && (_state != State.NonInteractable);
		}
		
		/// <summary>
		/// In play mode only, rebuilds the button wiring by running the disable path and then the
		/// enable path.
		/// </summary>
		private void RefreshButton()
		{
			if (!Application.isPlaying)
				return;
			
			OnDisable();
			OnEnable();
		}

	    private void Update()
	    {
		    // True when interactability and state disagree, for example state NonInteractable
		    // while the selectable is now interactable. The state and icon are then flipped; on
		    // losing interactability the timer and circle are also emptied.
		    if (_hasButton && _currentButtonSelectable.IsInteractable() != (_state != State.NonInteractable))
		    {
			    if (_currentButtonSelectable.IsInteractable())
			    {
				    _state = State.Idle;

				    if (_inputIcon != null)
				    {
					    _inputIcon.SetVisible(ShouldShowInputIcon(_buttonIsSelected));
				    }
			    }
			    else
			    {
				    _state     = State.NonInteractable;
				    _holdTimer = 0f;

				    _timeCircle.fillAmount = 0f;
				    if (_inputIcon != null)
				    {
					    _inputIcon.SetVisible(false);
				    }
			    }
		    }

		    if (_state == State.NonInteractable)
			    return;

		    bool buttonVisible;
		    switch (_usage)
		    {
			    case Usage.Registered:
				    buttonVisible = _inputAction.HasValue;
				    break;
			    case Usage.UIButton:
				    buttonVisible = (_buttonIsSelected && _requireSelection) || !_requireSelection;
				    break;
			    case Usage.None:
				    return;
			    default:
				    enabled = false;
				    throw new InvalidOperationException("Unsupported usage: " + _usage);
		    }

		    // The current input mode must be in one of the two masks; otherwise the key is ignored
		    // and the timer drains.
		    var instantMode = _instantInputModes.Contains(_inputManager.CurrentInputMode);
		    buttonVisible &= (_inputModes.Contains(_inputManager.CurrentInputMode)) || instantMode;
		    
		    var keyHeld = false;
		    if (buttonVisible)
		    {
			    keyHeld = _inputManager.IsKeyHeld(this, _inputAction.Value);
			    if (_pressId.HasValue)
			    {
				    var currentKeyPressId = _inputManager.GetKeyPressId(_inputAction.Value);
				    if (_pressId == currentKeyPressId)
					    keyHeld = false;
				    else
					    _pressId = null;
			    }
		    }
		    
			// Returning here also skips the fillAmount write, so the circle keeps the full value
			// it reached on the triggering frame throughout the punch.
			if (_filledTween?.IsPlaying() ?? false)
				return;

		    var holdDuration = SpeedToFloat(_holdDuration);
			if (keyHeld)
		    {
			    _state = State.Holding;
			    // On release, the else branch drains the timer at the same rate; a hold released
			    // at 0.25 s of Normal's 0.5 s takes 0.25 s to empty.
			    _holdTimer += Time.smoothDeltaTime;
			    if (_currentButtonSelectable != null)
				    _currentButtonSelectable.forceSelectionState = 2;
				    
			    if (_holdTimer >= holdDuration || instantMode)
			    {
				    // Records the press that fired, so the same continuing press cannot fire
				    // again.
				    _pressId = _inputManager.GetKeyPressId(_inputAction.Value);
				    if (_punchAnimation && !instantMode)
				    {
					    _state = State.SuccessAnimation;

					    var punchTransform = _punchTransform != null ? _punchTransform : transform;

					    var sequence = DOTween.Sequence()
					                          .Append(punchTransform.DOPunchScale(Vector3.one * _punchScale, _punchDuration));

					    if (_waitAfterPunch > 0f)
						    sequence.AppendInterval(_waitAfterPunch);

					    // On completion, the scale, timer and circle are reset before the callback
					    // runs, then any deferred unregister runs, and the state returns to Idle.
					    _filledTween = sequence.OnKill(() => _filledTween = null)
					                           .OnComplete(() =>
					                           {
						                           _timeCircle.transform.localScale = Vector3.one;
						                           _holdTimer                       = 0f;
						                           _timeCircle.fillAmount           = 0f;

						                           _toTrigger?.Invoke();
						                           if (_state == State.UnregisterAfterAnimation)
							                           UnregisterInput(true);

						                           _state = State.Idle;
					                           });
				    }
				    else
				    {
					    // The instant or no-animation path fires in the same frame and resets the
					    // timer immediately.
					    _toTrigger?.Invoke();
					    _state     = State.Idle;
					    _holdTimer = 0f;
				    }
			    }
		    }
		    else
		    {
			    if (_currentButtonSelectable != null)
				    _currentButtonSelectable.forceSelectionState = null;
				
			    _state     = State.Idle;
			    _holdTimer = Mathf.Max(0f, _holdTimer - Time.smoothDeltaTime);
		    }

		    // For example, 0.3 s held of Slow's 1.0 s fills 30 percent of the circle.
		    _timeCircle.fillAmount = Mathf.Clamp01(_holdTimer / holdDuration);
	    }

		private UISelectionProxy _buttonProxy;
	}
}
