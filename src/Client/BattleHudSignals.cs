/*
 * Holds settable delegate slots that battle HUD code uses to signal spell casting, spellbook,
 * gamepad selection, spell target and ability targeting events to each other.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Each property starts null, so a caller invoking one needs a null check such as ?.Invoke;
    /// assigning with = replaces every earlier handler, while += adds one.
    /// </summary>
    public class BattleHudSignals : IBattleHudSignals
    {
        public Action<ISpellDefinition> OnBeginCast { get; set; }
        public Action OnSpellbookCancelCast { get; set; }
        public Action OnSpellbookOpen { get; set; }
        public Action OnSpellbookClosed { get; set; }
        public Action OnSpellEffectComplete { get; set; }
        public Action<BattleHUDGamepadSelectionState> OnGamepadSelectionStateUpdated { get; set; }
        public Action<ISpellDefinition, string> OnRequestTargetInstruction { get; set; }
        public Action OnControllerCancelCast { get; set; }
        public Action OnClearSpellTargets { get; set; }
        public Action<IBattleTroopState> OnSetSpellTarget { get; set; }
        public Action<IBattleTroopState> OnBeginHoverSpellTarget { get; set; }
        public Action OnEndHoverSpellTarget { get; set; }
        public Action<TroopAbilityTargeting> OnBeginAbilityTargeting { get; set; }
        public Action<bool> OnEndAbilityTargeting { get; set; }
    }
}
