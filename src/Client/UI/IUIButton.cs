/*
 * Combines transform, image, text and selectable-holder contracts into a button with click,
 * right-click, press and hover callbacks, interactable state, sprite states and sound settings.
 */
using SongsOfConquest.Client.Menu;
using System;
using UnityEngine.UI;
namespace SongsOfConquest.Client.UI
{
    public interface IUIButton : IUITransform, IUIImage, IUIText, IUISelectableHolder
    {
        SpriteState SpriteState { get; set; }
        Action OnClicked { get; set; }
        Action OnRightClicked { get; set; }
        /// <summary>
        /// Unlike OnClicked, these callbacks receive the button itself, so one handler can serve
        /// many buttons.
        /// </summary>
        Action<IUIButton> OnClickedSelf { get; set; }
        Action<IUIButton> OnDown { get; set; }
        Action<IUIButton> OnHoverEnter { get; set; }
        Action<IUIButton> OnHoverExit { get; set; }
        bool Interactable { get; set; }
        MenuSoundDefinition SoundSettings { get; }
        void IgnoreTransparentText(bool value);
    }
}
