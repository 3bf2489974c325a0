/*
 * Bundles battle HUD signals as settable delegate properties, so spell casting, spellbook, target
 * hover and ability targeting events pass between HUD parts through one shared object. Assigning a
 * property with = drops earlier handlers, while += combines through get and set.
 * BattleHUDGamepadSelectionState names where gamepad focus sits, None being zero, and travels
 * through OnGamepadSelectionStateUpdated.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Client
{
    public interface IBattleHudSignals
    {
        System.Action<ISpellDefinition> OnBeginCast { get; set; }
        System.Action OnSpellbookCancelCast { get; set; }
        System.Action OnSpellbookOpen { get; set; }
        System.Action OnSpellbookClosed { get; set; }
        System.Action OnSpellEffectComplete { get; set; }
        System.Action<ISpellDefinition, string> OnRequestTargetInstruction { get; set; }
        System.Action OnControllerCancelCast { get; set; }
        System.Action OnClearSpellTargets { get; set; }
        System.Action<IBattleTroopState> OnSetSpellTarget { get; set; }
        System.Action<IBattleTroopState> OnBeginHoverSpellTarget { get; set; }
        System.Action OnEndHoverSpellTarget { get; set; }
        System.Action<TroopAbilityTargeting> OnBeginAbilityTargeting { get; set; }
        System.Action<bool> OnEndAbilityTargeting { get; set; }
        System.Action<BattleHUDGamepadSelectionState> OnGamepadSelectionStateUpdated { get; set; }
    }

    public enum BattleHUDGamepadSelectionState
    {
        None = 0,
        AttackingWielder,
        DefendingWielder,
        Queue,
        OptionButtons,
        Spellbook,
        PauseMenu,
        /// <summary>
        /// The selected troop's ability button.
        /// </summary>
        Abilities
    }
}
