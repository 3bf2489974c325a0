/*
 * Fades a blocker image in and out and forwards clicks on its button through OnBlockerClicked.
 * Show and Hide only set the fade direction and the button handler. Update moves the alpha each
 * frame and, once a fade-out reaches zero, completes the pending hide Async and deactivates the
 * object.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client
{

    public class SystemPopupBlocker : MonoBehaviour, ISystemPopupBlocker
    {
        private const float SPEED = 5.0f;
        [SerializeField] private UIImage _blockerImage;
        [SerializeField] private UIButton _blockerButton;
        private float _maxAlpha;
        private bool _isShowing;
        private Async _hideAsync;
        public Action OnBlockerClicked { get; set; }

        private void Awake()
        {
            // The image's starting alpha becomes the fade-in ceiling, and the image then starts
            // transparent with the object hidden.
            _maxAlpha = _blockerImage.Alpha;
            _blockerImage.Alpha = 0;
            this.gameObject.SetActive(false);
        }

        public void Show()
        {
            _isShowing = true;
            this.gameObject.SetActive(true);
            _blockerButton.OnClicked += () => OnBlockerClicked?.Invoke();
        }

        public Async Hide()
        {
            _isShowing = false;
            // Setting the event to null removes every handler, including the ones Show added.
            _blockerButton.OnClicked = null;
            if (!this.gameObject.activeSelf)
            {
                // The object is already hidden, so the caller gets an Async that is complete at
                // once.
                var hidden = new Async();
                hidden.Complete();
                return hidden;
            }
            // A fade-out cut short by Show keeps its handle, which the next fade-out completes.
            if (_hideAsync == null)
            {
                _hideAsync = new Async();
            }
            return _hideAsync;
        }

        private void Update()
        {
            if (_isShowing)
            {
                // Alpha changes by 5 per second, so fading up to a ceiling of 0.8 takes about 0.16
                // seconds.
                _blockerImage.Alpha += Time.smoothDeltaTime * SPEED;

                if (_blockerImage.Alpha >= _maxAlpha)
                {
                    _blockerImage.Alpha = _maxAlpha;
                }
            }
            else
            {
                _blockerImage.Alpha -= Time.smoothDeltaTime * SPEED;

                if (_blockerImage.Alpha <= 0)
                {
                    _blockerImage.Alpha = 0;
                    _hideAsync?.Complete();
                    _hideAsync = null;
                    this.gameObject.SetActive(false);
                }
            }
        }
    }
}
