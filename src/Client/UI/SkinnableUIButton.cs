/*
 * Picks the button's normal sprite and sprite-state set from two serialized choices: a game or
 * menu style, and a function such as primary or negative. Start applies the function first and
 * then the style, the latter without touching the click sound. After that, SetColor and SetType
 * each rerun the same sprite lookup, combining their new value with the other choice as currently
 * stored. The Image is looked up once and cached, and the required Image component means it is
 * present.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
	[RequireComponent(typeof(Image))]
	[ExecuteInEditMode]
	public class SkinnableUIButton : UIButton
	{
		public enum ButtonType
		{
			Game,
			Menu
		}

		public enum ButtonFunction
		{
			Primary,
			Secondary,
			Neutral,
			Negative,
			PrimarySmall,
		}

		[SerializeField]
		private ButtonType _buttonType;

		[SerializeField]
		private ButtonFunction _buttonFunction;
		
		[Header("Game buttons")]
		[SerializeField]
		private Sprite _primaryGameButtonSpriteNormal;

		[SerializeField]
		private SpriteState _primaryGameButtonSpriteState;

		[SerializeField]
		private Sprite _primarySmallGameButtonSpriteNormal;

		[SerializeField]
		private SpriteState _primarySmallGameButtonSpriteState;
		
		[SerializeField]
		private Sprite _secondaryGameButtonSpriteNormal;

		[SerializeField]
		private SpriteState _secondaryGameButtonSpriteState;

		[SerializeField]
		private Sprite _neutralGameButtonSpriteNormal;

		[SerializeField]
		private SpriteState _neutralGameButtonSpriteState;

		[Header("Menu buttons")]
		[SerializeField]
		private Sprite _primaryMenuButtonSpriteNormal;

		[SerializeField]
		private SpriteState _primaryMenuButtonSpriteState;

		[SerializeField]
		private Sprite _secondaryMenuButtonSpriteNormal;

		[SerializeField]
		private SpriteState _secondaryMenuButtonSpriteState;

		[SerializeField]
		private Sprite _neutralMenuButtonSpriteNormal;

		[SerializeField]
		private SpriteState _neutralMenuButtonSpriteState;

		[SerializeField]
		private Sprite _negativeMenuButtonSpriteNormal;

		[SerializeField]
		private SpriteState _negativeMenuButtonSpriteState;

		/// <summary>
		/// Caches the Image on first access, so repeated sprite changes skip the component lookup.
		/// </summary>
		private Image Image
		{
			get
			{
				if (_image == null)
				{
					_image = GetComponent<Image>();
				}

				return _image;
			}
		}

		/// <summary>
		/// With ExecuteInEditMode this also runs in the editor, so sprites follow the serialized
		/// fields there. Passing false leaves the click sound as configured.
		/// </summary>
		private void Start()
		{
			SetColor(_buttonFunction);
			SetType(_buttonType, false);
		}

		private ButtonFunction _previousButtonFunction;
		private ButtonType _previousButtonType;

		/// <summary>
		/// Stores the style, optionally switches the default click sound to the game or menu one,
		/// then applies the sprites for the stored function. In game style, Negative has no
		/// sprites, so the previous sprite stays; for example, switching a Negative menu button to
		/// Game keeps the negative menu sprite.
		/// </summary>
		private void SetType(ButtonType buttonType, bool updateSound = true)
		{
			_previousButtonType = _buttonType = buttonType;

			if (buttonType == ButtonType.Game)
			{
				if (updateSound)
				{
					_sound.ClickSound.Default = MenuSounds.ClickGameButton;
				}
				
				switch (_buttonFunction)
				{
					case ButtonFunction.Primary:
						Image.sprite = _primaryGameButtonSpriteNormal;
						GetButton().spriteState = _primaryGameButtonSpriteState;
						break;
					
					case ButtonFunction.PrimarySmall:
						Image.sprite = _primarySmallGameButtonSpriteNormal;
						GetButton().spriteState = _primarySmallGameButtonSpriteState;
						break;
					
					case ButtonFunction.Secondary:
						Image.sprite = _secondaryGameButtonSpriteNormal;
						GetButton().spriteState = _secondaryGameButtonSpriteState;
						break;
					
					case ButtonFunction.Neutral:
						Image.sprite = _neutralGameButtonSpriteNormal;
						GetButton().spriteState = _neutralGameButtonSpriteState;
						break;
					
					case ButtonFunction.Negative:
						break;
				}
			}
			else if (buttonType == ButtonType.Menu)
			{
				if (updateSound)
				{
					_sound.ClickSound.Default = MenuSounds.ClickMenuButton;
				}
				switch (_buttonFunction)
				{
					case ButtonFunction.Primary:
					// Menu style has no small variant, so PrimarySmall uses the primary menu
					// sprites.
					case ButtonFunction.PrimarySmall:
						Image.sprite = _primaryMenuButtonSpriteNormal;
						GetButton().spriteState = _primaryMenuButtonSpriteState;
						break;
					
					case ButtonFunction.Secondary:
						Image.sprite = _secondaryMenuButtonSpriteNormal;
						GetButton().spriteState = _secondaryMenuButtonSpriteState;
						break;
					
					case ButtonFunction.Neutral:
						Image.sprite = _neutralMenuButtonSpriteNormal;
						GetButton().spriteState = _neutralMenuButtonSpriteState;
						break;
					
					case ButtonFunction.Negative:
						Image.sprite = _negativeMenuButtonSpriteNormal;
						GetButton().spriteState = _negativeMenuButtonSpriteState;
						break;
				}
			}
		}

		/// <summary>
		/// Public entry for changing the function at runtime. It uses the same sprite table as
		/// SetType but never changes the sound, and in game style Negative again leaves the current
		/// sprite in place.
		/// </summary>
		public void SetColor(ButtonFunction buttonFunction)
		{
			_previousButtonFunction = _buttonFunction = buttonFunction;

			if (_buttonType == ButtonType.Game)
			{
				switch (buttonFunction)
				{
					case ButtonFunction.Primary:
						Image.sprite = _primaryGameButtonSpriteNormal;
						GetButton().spriteState = _primaryGameButtonSpriteState;
						break;
					
					case ButtonFunction.PrimarySmall:
						Image.sprite = _primarySmallGameButtonSpriteNormal;
						GetButton().spriteState = _primarySmallGameButtonSpriteState;
						break;
					
					case ButtonFunction.Secondary:
						Image.sprite = _secondaryGameButtonSpriteNormal;
						GetButton().spriteState = _secondaryGameButtonSpriteState;
						break;
					
					case ButtonFunction.Neutral:
						Image.sprite = _neutralGameButtonSpriteNormal;
						GetButton().spriteState = _neutralGameButtonSpriteState;
						break;
					
					case ButtonFunction.Negative:
						break;
				}
			}
			else if (_buttonType == ButtonType.Menu)
			{
				switch (buttonFunction)
				{
					case ButtonFunction.Primary:
					case ButtonFunction.PrimarySmall:
						Image.sprite = _primaryMenuButtonSpriteNormal;
						GetButton().spriteState = _primaryMenuButtonSpriteState;
						break;
					
					case ButtonFunction.Secondary:
						Image.sprite = _secondaryMenuButtonSpriteNormal;
						GetButton().spriteState = _secondaryMenuButtonSpriteState;
						break;
					
					case ButtonFunction.Neutral:
						Image.sprite = _neutralMenuButtonSpriteNormal;
						GetButton().spriteState = _neutralMenuButtonSpriteState;
						break;
					
					case ButtonFunction.Negative:
						Image.sprite = _negativeMenuButtonSpriteNormal;
						GetButton().spriteState = _negativeMenuButtonSpriteState;
						break;
				}
			}
		}
	}
}
