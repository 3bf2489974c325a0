/*
 * Wraps a Unity Slider with an optional value display, step buttons, limits, rounding and a popup
 * for typing a value. The inner Slider is found lazily by GetSlider, which also attaches the one
 * listener that plays sounds, enforces the limits, updates the display and raises the change
 * callbacks. The slider's stored value is scaled: public values such as SliderValue are multiplied
 * by ValueMultiplier, the display shows either a percentage or the scaled value, and typed input
 * is converted back the same way. Awake forces initialization, so the properties are usable early,
 * while Start wires the step buttons and optional rounding.
 */
using System;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UISlider : UITransform, IUISlider, IPointerUpHandler
    {
        [SerializeField] 
        private MenuSoundDefinition _sound = new MenuSoundDefinition();
        
        public Action<IUISlider> OnSliderValueChanged { get; set; }
        public Action OnSliderValueChangedSimple { get; set; }
        public Action<IUISlider> OnSliderPointerUp { get; set; }

        /// <summary>
        /// Last value that was accepted within the limits, used to decide whether the sound should
        /// be the increase or the decrease one.
        /// </summary>
        private float _previousSliderValue;
        private Slider _slider;
        private Text _text;
        private UITextMesh _textMesh;
                
        [SerializeField]
        private UITextMesh _percentText;
        
        [SerializeField]
        private UIButton _editValueButton;
        
        [SerializeField]
        private UIButton _decreaseButton;
        
        [SerializeField]
        private UIButton _increaseButton;
        
        [SerializeField]
        private bool _roundValue;
        
        /// <summary>
        /// A negative value means rounding is off; a positive value is the step that values snap
        /// to.
        /// </summary>
        [SerializeField] private float _nearestDecimal = -1;

        /// <summary>
        /// Setting a positive step when none was set before attaches the rounding listener once,
        /// even when _roundValue is off. Setting a new positive step over an existing one only
        /// changes the step.
        /// </summary>
        public float NearestDecimal
        {
            get => _nearestDecimal;
            set
            {
                if (_nearestDecimal < 0 && value > 0)
                {
                    GetSlider().onValueChanged.AddListener(UpdateSliderValue);
                }

                _nearestDecimal = value;
            }
        }

        [Inject]
        private ISystemPopups _systemPopups;
        
        [Inject]
        private ILocalizationHandler _localizationHandler;

        private bool _drawAsPercent = true;
        private float _valueMultiplier = 1;
        
        private bool _hasMinLimit = false;
        private float _minLimit = 0f;

        private bool _hasMaxLimit = false;
        private float _maxLimit = 0f;

        private void Start()
        {
            if (_decreaseButton != null)
            {
                _decreaseButton.OnClicked += HandleDecreaseClicked;
            }
            if (_increaseButton != null)
            {
                _increaseButton.OnClicked += HandleIncreaseClicked;
            }

            SetPercentText();

            // Rounding set in the inspector is only used when _roundValue is on and the step is
            // positive.
            if (_roundValue && _nearestDecimal > 0)
            {
                GetSlider().onValueChanged.AddListener(UpdateSliderValue);
            }
        }

        /// <summary>
        /// Snaps to the nearest multiple of the step. For example, with a step of 0.25, the value
        /// 0.6 gives 0.6 / 0.25 = 2.4, which rounds to 2 and becomes 0.5. Setting the value raises
        /// the change listeners again with 0.5, which already sits on the step, so the recursion
        /// stops there.
        /// </summary>
        private void UpdateSliderValue(float value)
        {
            float roundedValue = Mathf.Round(value / NearestDecimal) * NearestDecimal;
            GetSlider().value = roundedValue;
        }

        private void OnEnable()
        {
            if (_editValueButton != null)
            {
                _editValueButton.OnClickedInside += HandleTextClicked;
            }
        }

        private void OnDisable()
        {
            if (_editValueButton != null)
            {
                _editValueButton.OnClickedInside -= HandleTextClicked;
            }
        }

        /// <summary>
        /// Asks the user for a number and applies it when they confirm. Input that cannot be parsed
        /// shows an error message, and cancelling does nothing.
        /// </summary>
        private void HandleTextClicked(Vector2 clickPosition)
        {
            if (!_slider.interactable)
            {
                return;
            }

            if (_systemPopups is null)
            {
                return;
            }
                
            _systemPopups.AskForInput(string.Empty, 
                _localizationHandler.GetText("Common/ProvideNumber"), 
                _localizationHandler.GetText("Common/Confirm"), 
                _localizationHandler.GetText("Common/Cancel"))    
                .Wait(new Action<AsyncResponse>(x =>
                {
                    if (x.Success)
                    {
                        // Parsing uses the invariant culture, so the decimal separator is always a
                        // point.
                        if (float.TryParse(x.Message, NumberStyles.Any, CultureInfo.InvariantCulture, out float result))
                        {
                            // Converts typed input back to the slider's own scale. In percent mode
                            // 50 becomes 0.5. Otherwise, with a multiplier of 10, 30 becomes 3.
                            if (DrawAsPercent)
                            {
                                result /= 100;
                            }
                            else
                            {
                                result /= _valueMultiplier;
                            }
                            if (_slider != null)
                            {
                                _slider.value = result;
                            }
                            // Both callbacks are raised directly, so they fire even when the typed
                            // value equals the current one and the slider raises no change.
                            OnSliderValueChanged?.Invoke(this);
                            OnSliderValueChangedSimple?.Invoke();

                        }
                        else
                        {
                            _systemPopups
                                .ShowMessage(_localizationHandler.GetText("Common/ProvideNumber/Error"),
                                    _localizationHandler.GetText("Common/Ok"));
                        }
                    }
                }));
        }

        /// <summary>
        /// The step buttons move the raw slider value by 1, not by the multiplier or the rounding
        /// step.
        /// </summary>
        private void HandleIncreaseClicked()
        {
            _slider.value += 1;
        }

        private void HandleDecreaseClicked()
        {
            _slider.value -= 1;
        }

        /// <summary>
        /// The listener is attached only when _slider is first found, so however often GetSlider is
        /// called it is registered just once.
        /// </summary>
        private Slider GetSlider()
        {
            if (_slider == null)
            {
                _slider = GetComponentInChildren<Slider>();
                _slider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(x =>
                {
                    // Compares values at hundredths, truncated. For example, going from 0.25 to
                    // 0.26 gives 25 and 26, a delta of 1, and plays the increase sound. Changes
                    // smaller than a hundredth can truncate to a delta of 0 and play nothing.
                    int previousValue = (int)(_previousSliderValue * 100);
                    int delta = (int)(_slider.value * 100) - previousValue;
                    if (Math.Abs(delta) > 0)
                    {
                        MenuSoundManager.PlayMenuSound(delta > 0 
                            ? _sound.SliderIncreaseSound
                            : _sound.SliderDecreaseSound);
                    }

                    // Setting the value back inside a limit raises this listener again with the
                    // clamped value. That nested call does the bookkeeping and notifying, so the
                    // outer call skips it to avoid reporting the out-of-range value.
                    bool didApplyLimit = false;
                    if (_hasMaxLimit && x > SliderMaxLimit)
                    {
                        _slider.value = SliderMaxLimit;
                        didApplyLimit = true;
                    }

                    if (_hasMinLimit && x < SliderMinLimit)
                    {
                        _slider.value = SliderMinLimit;
                        didApplyLimit = true;
                    }

                    if (!didApplyLimit)
                    {
                        _previousSliderValue = _slider.value;
                        SetPercentText();
                        OnSliderValueChanged?.Invoke(this);
                        OnSliderValueChangedSimple?.Invoke();
                        UpdateButtons();
                    }
                }));
            }
            return _slider;
        }

        public Selectable GetSelectable()
        {
            return GetSlider();
        }

        /// <summary>
        /// A step button is disabled when the slider sits exactly on the matching limit, or when
        /// the slider is not interactable.
        /// </summary>
        private void UpdateButtons()
        {
            if (_increaseButton != null)
            {
                _increaseButton.Interactable = _slider.value != SliderMaxLimit && _slider.IsInteractable();
            }
                
            if (_decreaseButton != null)
            {
                _decreaseButton.Interactable = _slider.value != SliderMinLimit && _slider.IsInteractable();
            }
        }

        public FontColor PercentTextColor
        {
            get => _percentText.FontColor;
            set => _percentText.FontColor = value;
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            OnSliderPointerUp.SafeInvoke(this);
        }
        
        /// <summary>
        /// In percent mode the raw value is scaled by 100 and rounded to a whole number, so 0.456
        /// shows as "46%". Otherwise the display shows the raw value times the multiplier,
        /// unrounded.
        /// </summary>
        private void SetPercentText()
        {
            if (_percentText == null || _slider == null)
            {
                return;
            }
            if (_drawAsPercent)
            {
                float val = _slider.value * 100;
                _percentText.Text = Math.Round(val).ToString() + "%";
            }
            else
            {
                _percentText.Text = (_slider.value * _valueMultiplier).ToString();
            }
        }

        private void Awake()
        {
            ForceInitialize();
        }
        
        /// <summary>
        /// Fills the cached slider and text references and refreshes the display. It can be called
        /// before Awake, because every getter is lazy.
        /// </summary>
        public void ForceInitialize()
        {
            GetSlider();
            GetText();
            GetTextMesh();
            SetPercentText();
        }
        
        /// <summary>
        /// Reads and writes in scaled units and never notifies. For example, with a multiplier of
        /// 100, setting 30 stores 0.3 and reading it back gives 30.
        /// </summary>
        public float SliderValue 
        {
            get => GetSlider() != null ? GetSlider().value * _valueMultiplier : 0;
            set
            {
                if (GetSlider() != null)
                {
                    GetSlider().SetValueWithoutNotify(value / _valueMultiplier);   
                }
            }
        }
        
        /// <summary>
        /// Unlike SliderValue, this takes a raw, unscaled value. It only raises the listeners and
        /// callbacks when sendNotify is true.
        /// </summary>
        public void SetSliderValue(float sliderValue, bool sendNotify)
        {
            Slider slider = GetSlider();
            
            if (sendNotify) 
            {
                slider.value = sliderValue;
            }
            else
            {
                slider.SetValueWithoutNotify(sliderValue);
            }
        }
        
        public float SliderMinValue
        {
            get => GetSlider() != null ? GetSlider().minValue : 0;
            set
            {
                if (GetSlider() != null)
                {
                    GetSlider().minValue = value;   
                }
            }
        }
        
        public float SliderMaxValue
        {
            // Falls back to 1 when no slider is found, which matches the default maximum of a
            // Unity Slider.
            get => GetSlider() != null ? GetSlider().maxValue : 1;
            set
            {
                if (GetSlider() != null)
                {
                    GetSlider().maxValue = value;   
                }
            }
        }
        
        public bool UseWholeNumbers
        {
            get => GetSlider() != null ? GetSlider().wholeNumbers : false;
            set
            {
                if (GetSlider() != null)
                {
                    GetSlider().wholeNumbers = value;   
                }
            }
        }

        public float ValueMultiplier 
        {
            get => _valueMultiplier;
            set
            {
                _valueMultiplier = value;
                SetPercentText();
            }
        }
        
        public bool DrawAsPercent 
        {
            get => _drawAsPercent;
            set
            {
                _drawAsPercent = value;
                SetPercentText();
            }
        }
        
        /// <summary>
        /// With no explicit limit, the limits fall back to the slider's own minimum and maximum.
        /// Setting a limit does not move the current value; it is only enforced on the next change.
        /// </summary>
        public float SliderMinLimit 
        {
            get => _hasMinLimit ? _minLimit : SliderMinValue;
            set
            {
                _minLimit = value;
                _hasMinLimit = true;
            }
        }
        
        public float SliderMaxLimit
        {
            get => _hasMaxLimit ? _maxLimit : SliderMaxValue;
            set
            {
                _maxLimit = value;
                _hasMaxLimit = true;
            }
        }

        /// <summary>
        /// Once the flags are cleared, both limits fall back to the slider's minimum and maximum
        /// again.
        /// </summary>
        public void ClearLimits()
        {
            SliderMaxLimit = 0;
            SliderMinLimit = 0;
            _hasMaxLimit = false;
            _hasMinLimit = false;
        }

        private Text GetText()
        {
            if (_text == null)
            {
                _text = GetComponentInChildren<Text>();
            }
            return _text;
        }

        private UITextMesh GetTextMesh()
        {
            if (_textMesh == null)
            {
                _textMesh = GetComponentInChildren<UITextMesh>();
            }
            return _textMesh;
        }
        
        /// <summary>
        /// The text mesh is preferred when reading. Writing updates both targets and hides any of
        /// them whose text is empty.
        /// </summary>
        public string Text 
        {
            get
            {
                if (_textMesh != null)
                {
                    return _textMesh.Text;
                }
                else if (_text != null)
                {
                    return _text.text;
                }
                return string.Empty;
            }
            set
            {
                if (_textMesh != null)
                {
                    _textMesh.Text = value;
                    _textMesh.Active = !string.IsNullOrEmpty(value);
                }
                if (_text != null)
                {
                    _text.text = value;
                    _text.gameObject.SetActive(!string.IsNullOrEmpty(value));
                }
            }
        }
        public Color TextColor 
        {
            get
            {
                if (_textMesh != null)
                {
                    return _textMesh.color;
                }
                if (_text != null)
                {
                    return _text.color;
                }
                return Color.white;
            }
            set
            {
                if (_textMesh)
                {
                    _textMesh.color = value;
                }
                if (_text)
                {
                    _text.color = value;
                }
            }
        }

        /// <summary>
        /// The step buttons and the input icon follow the slider's interactable state.
        /// </summary>
        public bool Interactable 
        {
            get => GetSlider() != null && GetSlider().interactable;
            set
            {
                if (GetSlider() != null)
                {
                    GetSlider().interactable = value;
                }
                UpdateButtons();

                if (InputIcon != null)
                {
                    InputIcon.SetVisible(value);
                }
            }
        }
            
        public override TooltipDescription Tooltip
        {
            // Uses _textMesh directly, so it depends on a text mesh having been found during
            // initialization.
            get => _textMesh.Tooltip;
            set => _textMesh.Tooltip = value;
        }
    }
}
