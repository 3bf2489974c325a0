/*
 * Provides a screen-space label that follows the gamepad cursor in battle and shows what the
 * confirm and inspect buttons would do on that tile. The tile position is converted both ways
 * between map points and screen positions through the brain camera and the cartography converter,
 * and only the transform's screen position is stored. Setting Mode rebuilds the localized prompt
 * text and shows the label; the Hidden mode only hides it.
 */
using System;
using Fennelia.Cartography;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleGamepadTileInfo : MonoBehaviour, IBattleGamepadTileInfo
    {
        [SerializeField] private UITextMesh _label;
        
        [Inject] private readonly ICartographyConverter _converter;
        [Inject] private readonly ICameraLookup _cameraLookup;
        [Inject] private readonly ILocalizationHandler _localization;

        private BattleGamepadTileInfoMode _mode;

        public bool Visible
        {
            get => _label.Active;
            set => _label.Active = value;
        }

        public Vector2Int TilePosition
        {
            // The getter converts the stored screen position back into a tile. If the camera has
            // moved since the last set, it can return a different tile.
            get => _converter.WorldToPoint(_cameraLookup.GetBrainCamera().ScreenToWorldPoint(ScreenPosition)).ToVector2Int();
            set => ScreenPosition = _cameraLookup.GetBrainCamera().WorldToScreenPoint(_converter.PointToWorld(value.ToInt2()));
        }
        
        public Vector2 ScreenPosition
        {
            get => transform.position;
            set => transform.position = value;
        }
        
        public BattleGamepadTileInfoMode Mode
        {
            get => _mode;
            set
            {
                // Assigning the current mode again does nothing, so the text is only rebuilt when
                // the mode actually changes.
                if (_mode == value) return;
                
                _mode = value;
                
                _label.Active = _mode != BattleGamepadTileInfoMode.Hidden;

                if (_mode == BattleGamepadTileInfoMode.Hidden) return;

                // The inspect prompt is shared by three of the modes, so it is built once before
                // the switch.
                var inspectReplacement = " " + _localization.GetText("Battle/InspectTile/Inspect.Gamepad");
                var inspect = UIStringCache.GetInputActionTag(InputActions.Gamepad.BattleInspectTooltip) + inspectReplacement;

                switch (_mode)
                {
                    case BattleGamepadTileInfoMode.Inspect: _label.Text = inspect; break;

                    case BattleGamepadTileInfoMode.Move:
                    {
                        var pathPrompt = _localization.GetText("Battle/InspectTile/ClickToMove");
                        _label.Text = UIStringCache.GetInputActionTag(InputActions.Gamepad.CursorConfirm) + " " + pathPrompt;
                        break;
                    }
                    
                    case BattleGamepadTileInfoMode.InspectOrCantAttack:
                    {
                        var attackPrompt = _localization.GetText("Battle/InspectTroop/AttackPreview/CantAttack");
                        // The red colour tag wraps only the confirm prompt. The inspect part after
                        // the closing tag keeps the default colour.
                        _label.Text = UIStringCache.GetColorTag(FontColor.Red) + UIStringCache.GetInputActionTag(InputActions.Gamepad.CursorConfirm) + " " + attackPrompt + "</color> " + inspect;
                        break;
                    }
                    
                    case BattleGamepadTileInfoMode.InspectOrAttack:
                    {
                        var attackPrompt = _localization.GetText("Battle/InspectTroop/AttackPreview/ClickToAttack");
                        _label.Text = UIStringCache.GetInputActionTag(InputActions.Gamepad.CursorConfirm) + " " + attackPrompt + " " + inspect;
                        break;
                    }

                    // Hidden has already returned above, so only values outside the enum reach
                    // this branch.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void Awake()
        {
            // The label starts hidden until Mode or Visible turns it on.
            _label.Active = false;
        }
    }
}
