/*
 * Hides an element while the font manifest reports the Large size: it sets the CanvasGroup alpha
 * to zero and, when a LayoutElement is assigned, takes the element out of layout. The Default size
 * restores both. It listens only while enabled.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
	public class HideWhenLargeFont : MonoBehaviour, IFontManifestChangeHandler
	{
		FontManifestSize _currentSize;
		
		[SerializeField] LayoutElement _layoutElement = default;
		[SerializeField] CanvasGroup _canvasGroup;
		
		[UsedImplicitly]
		private void OnEnable()
		{
			FontManifest.RegisterManifestChangeHandler(this, true);
		}

		private void OnDisable()
		{
			FontManifest.TryUnregisterManifestChangeHandler(this);
		}

		public void OnFontManifestChanged(IFontManifest newManifest)
		{
			FontManifestSize size = newManifest.GetSize();

			// _currentSize starts at the enum's zero value, so a first notification with that size
			// applies nothing and the authored state stays.
			if (_currentSize == size)
				return;

			_currentSize = size;
			HandleManifestChanged(_currentSize);
		}

		private void HandleManifestChanged(FontManifestSize size)
		{
			switch (size)
			{
				case FontManifestSize.Default:
					_canvasGroup.alpha = 1;
					if (_layoutElement)
					{
						_layoutElement.ignoreLayout = false; 
					}
					break;
				case FontManifestSize.Large:
					_canvasGroup.alpha = 0;
					if (_layoutElement)
					{
						_layoutElement.ignoreLayout = true;
					}
					break;
				default:
					throw new ArgumentException("Received FontManifest with unsupported FontManifestSize variant");
			}
		}
	}
}
