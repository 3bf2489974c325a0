/*
 * Wraps a Unity Button and turns pointer, selection and submit events into callbacks that can be
 * assigned, adding sounds, double-click detection and a gamepad path. Pointer clicks and submits
 * share one last-click timestamp, so a left click followed quickly by a submit can count as a
 * double, and the same holds in reverse. Setting Interactable updates the Button, its child
 * Selectables, the optional text and image dimming, and the InputIcon together. The image and text
 * accessors tolerate a missing Image, Text or UITextMesh and return neutral fallbacks.
 */
using System;
using JetBrains.Annotations;
using SongsOfConquest.Client.Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(Button))]
    public class UIButton : UITransform, IUIButton, IPointerEnterHandler, IPointerDownHandler, IPointerClickHandler, IPointerExitHandler, ISelectHandler, ISubmitHandler
    {
        public Action OnClicked { get; set; }
        public Action<IUIButton> OnClickedSelf { get; set; }
        public Action OnGamepadDown { get; set; }
        public Action OnDoubleClicked { get; set; }
        public Action<IUIButton> OnDoubleClickedSelf { get; set; }
        public Action OnRightClicked { get; set; }
        /// <summary>Left clicks while interactable, with the screen position clicked.</summary>
        public Action<Vector2> OnClickedInside { get; set; }
        
        public Action<IUIButton> OnHoverEnter { get; set; }
        public Action<IUIButton> OnDown { get; set; }
        public Action<IUIButton> OnHoverExit { get; set; }

        public Action<BaseEventData> OnClickedWithEvent { get; set; }
        public Action<BaseEventData> OnDoubleClickedWithEvent { get; set; }
        /// <summary>
        /// Asked on submit after the interactable check and before anything else runs; returning
        /// false cancels the submit, including its sound.
        /// </summary>
        public Func<IUIButton, bool> InterceptSubmit { get; set; }

        private Button _button;
        /// <summary>
        /// Set through IgnoreTransparentText; when true, the Interactable setter leaves the text
        /// mesh alpha alone.
        /// </summary>
        private bool _ignoreTransparentText;

        [SerializeField] protected Image _image = default;
        [SerializeField] private Text _text;
        [SerializeField] private UITextMesh _textMesh;
        [SerializeField] protected MenuSoundDefinition _sound;
        
        protected Button GetButton()
        {
            // Looked up once and cached; Dispose clears the cache, so the next call looks it up
            // again.
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }
            return _button;
        }

        public Selectable GetSelectable()
        {
            return GetButton();
        }

        public void IgnoreTransparentText(bool value)
        {
            _ignoreTransparentText = value;
        }
        
        public MenuSoundDefinition SoundSettings => _sound;
        
        public SpriteState SpriteState
        {
            get { return GetButton().spriteState; }
            set { GetButton().spriteState = value; }
        }

        public bool Interactable
        {
            get
            {
                // IsInteractable also reports false when a parent CanvasGroup turns off
                // interaction, so the getter can differ from the value last set.
                return GetButton().IsInteractable();
            }
            set
            {
                GetButton().interactable = value; 
                if (_textMesh && !_ignoreTransparentText)
                {
                    SetTextMeshAlphaOnInteractable(value);
                } 
                
                if (_image)
                {
                    SetImageAlphaOnInteractable(value);
                }
                
                // GetComponentsInChildren also returns this object's own Button, so it is set a
                // second time here along with every active child Selectable.
                var selectableChildren = GetComponentsInChildren<Selectable>();
                foreach (var child in selectableChildren)
                {
                    child.interactable = value;
                }
                
                if (InputIcon != null)
                {
                    InputIcon.SetVisible(value);
                }
            }
        }
        
        private void SetTextMeshAlphaOnInteractable(bool value)
        {
            Color curColor = _textMesh.color;
            // Enabling always forces full alpha. Disabling dims only text that is close to opaque:
            // 1 becomes 0.1 and 0.95 becomes 0.095, while text already dimmed to 0.1 is left as it
            // is, so repeated disables do not compound.
            if (value)
            {
                curColor.a = 1;
            }
            else if (Math.Abs(curColor.a - 1) < .1f)
            {
                curColor.a *= 0.1f;
            }

            _textMesh.color = curColor;
        }

        private void SetImageAlphaOnInteractable(bool value)
        {
            // Dimming applies only to images that are not raycast targets; other images keep their
            // color.
            if (_image.raycastTarget == false)
            {
                var imageColor = _image.color;
                if (value)
                {
                    imageColor = new Color(imageColor.r, imageColor.g, imageColor.b, 1f);
                }
                else
                {
                    imageColor = new Color(imageColor.r, imageColor.g, imageColor.b, 0.3f);
                }
                _image.color = imageColor;
            }
        }
        
        /// <summary>
        /// The image accessors fall back when no Image is assigned: a null sprite or material,
        /// white color, false aspect and a fill of 1. Their setters then do nothing.
        /// </summary>
        public Sprite Sprite
        {
            get => _image != null ? _image.sprite : null;
            set
            {
                if (_image != null)
                {
                    _image.sprite = value;
                }
            }
        }

        public UITextMesh TextMesh => _textMesh;

        public Material Material
        {
            get => _image != null ? _image.material : null;
            set
            {
                if (_image != null)
                {
                    _image.material = value;
                }
            }
        }
        
        public Color SpriteColor
        {
            get => _image != null ? _image.color : Color.white;
            set
            {
                if (_image != null)
                {
                    _image.color = value;
                }
            }
        }

        /// <summary>
        /// Reads prefer the UITextMesh, then the Text, then an empty string; writes go to both when
        /// both are assigned.
        /// </summary>
        public string Text
        {
            get
            {
                if (_textMesh != null)
                {
                    return _textMesh.Text;
                }

                if (_text != null)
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
                }
                
                if (_text != null)
                {
                    _text.text = value;
                }
            }
        }

        public Color TextColor
        {
            get
            {
                if(_textMesh != null)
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
                if (_textMesh != null)
                {
                    _textMesh.color = value;
                }
                
                if (_text != null)
                {
                    _text.color = value;
                }
            }
        }
        
        public bool PreserveAspect 
        { 
            get => _image != null && _image.preserveAspect; 
            set 
            {
                if (_image != null)
                {
                    _image.preserveAspect = value;
                }
            }
        }
        
        public float FillAmount {
            get => _image == null ? 1 : _image.fillAmount;
            set
            {
                if (_image != null)
                {
                    _image.fillAmount = value;
                }    
            } 
        }

        public void SetNativeSize()
        {
            // Unlike the other image accessors this one has no null check, so it needs an assigned
            // Image.
            _image.SetNativeSize();
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The hover sound plays whether or not the button is interactable.
            MenuSoundManager.PlayMenuSound(_sound.HoverSound); 
            OnHoverEnter?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverExit?.Invoke(this);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only these callbacks are cleared. The double-click, right-click, gamepad,
            // event-carrying, OnClickedInside and InterceptSubmit callbacks keep their
            // subscribers.
            _button = null;
            OnClicked = null;
            OnClickedSelf = null;
            OnHoverEnter = null;
            OnHoverExit = null;
            OnDown = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Interactable &&
                eventData.button == PointerEventData.InputButton.Left)
            {
                OnDown?.Invoke(this);
            }
        }

        /// <summary>
        /// Two clicks count as a pair when the second comes less than this many seconds after the
        /// previous one.
        /// </summary>
        private float _doubleClickIntervalSeconds = 0.5f;
        /// <summary>
        /// Starts at 0, so within the first half second of Time.time any first click already counts
        /// as a second click.
        /// </summary>
        private float _lastClickTime;
        
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }
            
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Double-click handling is on only when a double-click callback is assigned;
                // otherwise every rapid click fires the single-click callbacks.
                bool isDoubleClickOverridden = OnDoubleClicked != null || OnDoubleClickedSelf != null || OnDoubleClickedWithEvent != null;
                // Example: a previous click at 10.0 and this one at 10.3 gives 10.5 > 10.3, a
                // second click, while a click at 10.6 is single. Because the time is updated on
                // every left click, a third click at 10.5 pairs with the one at 10.3 and fires the
                // double callbacks again.
                bool isSecondClick = _lastClickTime + _doubleClickIntervalSeconds > Time.time;
                
                MenuSoundManager.PlayMenuSound(_sound.ClickSound);
                if (isDoubleClickOverridden && isSecondClick)
                {
                    // The first click of a pair has already fired the single-click callbacks, so a
                    // double adds to them and does not replace them.
                    OnDoubleClicked?.Invoke();
                    OnDoubleClickedSelf?.Invoke(this);
                    OnDoubleClickedWithEvent?.Invoke(eventData);
                }
                else
                {
                    OnClicked?.Invoke();
                    OnClickedSelf?.Invoke(this);
                    OnClickedWithEvent?.Invoke(eventData);
                }
                // Fires on every left click, single or double, with the pointer's screen position.
                OnClickedInside?.Invoke(eventData.position);
                _lastClickTime = Time.time;
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                // A right click plays a sound only when a right-click handler is assigned.
                if (OnRightClicked != null)
                {
                    MenuSoundManager.PlayMenuSound(_sound.ClickSound);
                    OnRightClicked();
                }
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            if (InterceptSubmit != null && !InterceptSubmit.Invoke(this))
            {
                return;
            }

            // Unlike pointer clicks, OnDoubleClickedWithEvent does not turn on double handling
            // here and is never called, and OnClickedInside is not fired.
            bool isDoubleClickOverridden = OnDoubleClicked != null || OnDoubleClickedSelf != null;
            bool isSecondClick = _lastClickTime + _doubleClickIntervalSeconds > Time.time;
                
            MenuSoundManager.PlayMenuSound(_sound.ClickSound);
            // When assigned, OnGamepadDown replaces both the single and the double callbacks for
            // submits.
            if (OnGamepadDown != null)
            {
                OnGamepadDown();
            }
            else if (isDoubleClickOverridden && isSecondClick)
            {
                OnDoubleClicked?.Invoke();
                OnDoubleClickedSelf?.Invoke(this);
            }
            else
            {
                OnClicked?.Invoke();
                OnClickedSelf?.Invoke(this);
                OnClickedWithEvent?.Invoke(eventData);
            }
            _lastClickTime = Time.time;
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Selection plays the hover sound, even when the button is not interactable.
            MenuSoundManager.PlayMenuSound(_sound.HoverSound);
        }
    }
}
