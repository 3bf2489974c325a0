/*
 * Switches a UI element between a normal and a large size by listening for font manifest changes
 * while it is enabled. When a LayoutElement is assigned, it adjusts that element's min and
 * preferred sizes; otherwise it adjusts the RectTransform's anchored position and size delta. On a
 * switch to Large, each override that holds a value first captures the current value as its
 * default and then applies itself. A switch back to Normal restores only the values that were
 * captured. GetInfoString reports the captured defaults.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ResizeForLargeFont : MonoBehaviour, IFontManifestChangeHandler
    {
        /// <summary>
        /// When this is set, only the layout overrides apply and the rect-transform overrides are
        /// ignored. When it is null, the component works on the RectTransform instead.
        /// </summary>
        [SerializeField]
        private LayoutElement _layoutElement = null;

        /// <summary>
        /// Each Optional override is applied in Large mode only when it holds a value; an empty one
        /// leaves that property untouched.
        /// </summary>
        [SerializeField]
        private Optional<float> _minWidth = default;

        [SerializeField]
        private Optional<float> _minHeight = default;

        [SerializeField]
        private Optional<float> _preferredWidth = default;

        [SerializeField]
        private Optional<float> _preferredHeight = default;

        [SerializeField]
        private Optional<Vector2> _anchoredPosition = default;

        [SerializeField]
        private Optional<Vector2> _sizeDelta = default;
        
        private RectTransform _rectTransform;

        /// <summary>
        /// Holds the enum's default value until the first notification that differs from it.
        /// </summary>
        private FontManifestSize _currentSize;

        /// <summary>
        /// These stay null until the Large branch captures them. Normal restores only the non-null
        /// ones, so a switch to Normal before any Large switch changes nothing.
        /// </summary>
        private float? _defaultMinWidth;
        private float? _defaultMinHeight;
        private float? _defaultPreferredWidth;
        private float? _defaultPreferredHeight;

        private Vector2? _defaultAnchoredPosition;
        private Vector2? _defaultSizeDelta;

        /// <summary>
        /// Chooses between the rect-transform defaults and the layout defaults using the same null
        /// test as OnFontManifestChanged.
        /// </summary>
        [UsedImplicitly]
        private string GetInfoString()
        {
            return _layoutElement == null ? 
                  $"Anchored Position Default: {FormatCaptured(_defaultAnchoredPosition)}\n" +
                  $"Size Delta Default: {FormatCaptured(_defaultSizeDelta)}" : 
                  
                  $"Default Min Width: {FormatCaptured(_defaultMinWidth)}\n" +
                  $"Default Min Height: {FormatCaptured(_defaultMinHeight)}\n" +
                  $"Default Preferred Width: {FormatCaptured(_defaultPreferredWidth)}\n" +
                  $"Default Preferred Height: {FormatCaptured(_defaultPreferredHeight)}";
        }

        /// <summary>
        /// Shows "&lt;not captured&gt;" for a null capture rather than an empty string.
        /// </summary>
        private static string FormatCaptured<T>(T? value) where T : struct
        {
            return value?.ToString() ?? "<not captured>";
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            // Paired with the unregistration in OnDisable, so a disabled element stops reacting to
            // font changes.
            FontManifest.RegisterManifestChangeHandler(this, true);
        }

        private void OnDisable()
        {
            FontManifest.TryUnregisterManifestChangeHandler(this);
        }

        public void OnFontManifestChanged(IFontManifest newManifest)
        {
            var newSize = newManifest.GetSize();

            // Skipping a repeated size protects the captured defaults. Without this check, a
            // second Large notification would capture the already enlarged values as the defaults.
            if (_currentSize == newSize)
            {
                return;
            }

            _currentSize = newSize;

            if (_layoutElement != null)
            {
                HandleManifestChangedLayoutElement(_currentSize);
            }
            else
            {
                HandleManifestChangedRectTransform(_currentSize);
            }
        }

        private void HandleManifestChangedRectTransform(FontManifestSize size)
        {
            switch (size)
            {
               case FontManifestSize.Normal:
                   if (_defaultAnchoredPosition.HasValue)
                   {
                       _rectTransform.anchoredPosition = _defaultAnchoredPosition.Value;
                   }
                   
                   if (_defaultSizeDelta.HasValue)
                   {
                       _rectTransform.sizeDelta = _defaultSizeDelta.Value;
                   }
                   break;
               
               case FontManifestSize.Large:
                   if (_anchoredPosition.HasValue())
                   {
                       // The capture must happen before the assignment so that the default holds
                       // the value from before the override. Example: sizeDelta (100,40) with an
                       // override of (140,60) stores (100,40), and a later switch to Normal
                       // restores it.
                       _defaultAnchoredPosition = _rectTransform.anchoredPosition;
                       _rectTransform.anchoredPosition = _anchoredPosition.GetOr(default);   
                   }
                   
                   if (_sizeDelta.HasValue())
                   {
                       _defaultSizeDelta = _rectTransform.sizeDelta;
                       _rectTransform.sizeDelta = _sizeDelta.GetOr(default);
                   }
                   break;
               
               default:
                   // Any size other than Normal or Large throws, and the layout branch below does
                   // the same.
                   throw new ArgumentException("Received FontManifest with unsupported FontManifestSize variant");
            }
        }

        private void HandleManifestChangedLayoutElement(FontManifestSize size)
        {
            switch (size)
            {
                case FontManifestSize.Normal:
                    if (_defaultMinWidth.HasValue)
                    {
                        _layoutElement.minWidth = _defaultMinWidth.Value;
                    }
                    
                    if (_defaultMinHeight.HasValue)
                    {
                        _layoutElement.minHeight = _defaultMinHeight.Value;
                    }
                    
                    if (_defaultPreferredWidth.HasValue)
                    {
                        _layoutElement.preferredWidth = _defaultPreferredWidth.Value;
                    }
                    
                    if (_defaultPreferredHeight.HasValue)
                    {
                        _layoutElement.preferredHeight = _defaultPreferredHeight.Value;
                    }
                    break;
                
                case FontManifestSize.Large:
                    if (_minWidth.HasValue())
                    {
                        _defaultMinWidth = _layoutElement.minWidth;
                        // The 0 fallback is used only for an empty Optional, which the HasValue
                        // check has already ruled out.
                        _layoutElement.minWidth = _minWidth.GetOr(defaultValue:0f);
                    }
                    
                    if (_minHeight.HasValue())
                    {
                        _defaultMinHeight = _layoutElement.minHeight;
                        _layoutElement.minHeight = _minHeight.GetOr(defaultValue: 0f);
                    }
                    
                    if (_preferredWidth.HasValue())
                    {
                        _defaultPreferredWidth = _layoutElement.preferredWidth;
                        _layoutElement.preferredWidth = _preferredWidth.GetOr(defaultValue: 0f);
                    }
                    
                    if (_preferredHeight.HasValue())
                    {
                        _defaultPreferredHeight = _layoutElement.preferredHeight;
                        _layoutElement.preferredHeight = _preferredHeight.GetOr(defaultValue: 0f);
                    }
                    break;
                
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
