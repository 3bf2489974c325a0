/*
 * Passes a commander's offense and defense down to the troops below it by building three
 * inheritance modifiers: melee and ranged offense from the Offense stat, and troop defense from
 * the Defense stat. The modifiers are not built during initialization. They are built on the first
 * ApplyInheritanceModifiers call and rebuilt there whenever a stat no longer equals the amount
 * stored in its modifier. Subclasses supply the stats source and the unique ids for new modifiers.
 * Removal spreads the same list through the node, and disposal drops the list.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Server.Bacterias {
    public abstract class AbstractPassCommanderStatsBacteria : AbstractBacteria {
        protected abstract int GenerateUniqueId();

        protected abstract ICommanderStats CommanderStats { get; }

        /// <summary>
        /// Holds the modifiers from the last build; both apply and removal spread these same
        /// instances through Node.
        /// </summary>
        private List<IBacteriaModifier> _createdModifiers = new List<IBacteriaModifier>();

        public override bool ContainsGlobals => false;
        public override bool IsBasedOnDynamicData => true;

        protected override void HandleInitialize() {
            // Do not setup modifiers here. They are set up and applied in ApplyInheritanceModifiers
        }

        private void SetupModifiers() {
            // Each modifier gets a fresh unique id, copies the current stat value as a flat Value
            // amount, and has no filters with AND evaluation.
            _createdModifiers.Add(new BacteriaModifier(GenerateUniqueId(), BacteriaPropagation.Inheritance, BacteriaModifierType.TroopMeleeOffense, CommanderStats.Offense.GetValue(), BacteriaModifierApplicationType.Value, _bacteriaReference.Id, RegisteredOwner, null, BacteriaPropagationFilterEvaluation.AND));
            _createdModifiers.Add(new BacteriaModifier(GenerateUniqueId(), BacteriaPropagation.Inheritance, BacteriaModifierType.TroopRangedOffense, CommanderStats.Offense.GetValue(), BacteriaModifierApplicationType.Value, _bacteriaReference.Id, RegisteredOwner, null, BacteriaPropagationFilterEvaluation.AND));
            _createdModifiers.Add(new BacteriaModifier(GenerateUniqueId(), BacteriaPropagation.Inheritance, BacteriaModifierType.TroopDefense, CommanderStats.Defense.GetValue(), BacteriaModifierApplicationType.Value, _bacteriaReference.Id, RegisteredOwner, null, BacteriaPropagationFilterEvaluation.AND));
        }

        /// <summary>
        /// Example: the modifiers were built when Offense was 5 and Offense is now 7, so the melee
        /// modifier's AmountToAdd of 5 differs and this returns true. All three modifiers are then
        /// rebuilt, not only the one that changed.
        /// </summary>
        private bool DidStatsChange() {
            for (int i = 0; i < _createdModifiers.Count; ++i) {
                IBacteriaModifier modifier = _createdModifiers[i];
                if (modifier.Type == BacteriaModifierType.TroopMeleeOffense && CommanderStats.Offense.GetValue() != modifier.AmountToAdd) {
                    return true;
                }
                if (modifier.Type == BacteriaModifierType.TroopRangedOffense && CommanderStats.Offense.GetValue() != modifier.AmountToAdd) {
                    return true;
                }
                if (modifier.Type == BacteriaModifierType.TroopDefense && CommanderStats.Defense.GetValue() != modifier.AmountToAdd) {
                    return true;
                }
            }
            return false;
        }

        public override void ApplyInheritanceModifiers() {
            if (IsEnabled) {
                // An empty list means no build has happened since creation or disposal.
                if (_createdModifiers.Count == 0 || DidStatsChange()) {
                    _createdModifiers.Clear();
                    SetupModifiers();
                }
                for (int i = 0; i < _createdModifiers.Count; ++i) {
                    Node.PropagateApplyModifier(_createdModifiers[i]);
                }
            }
        }

        public override void RemoveAllModifiers() {
            // Runs when the bacteria is enabled or when IsDirty is set, and clears IsDirty
            // afterwards.
            if (IsEnabled || IsDirty) {
                for (int i = 0; i < _createdModifiers.Count; ++i) {
                    Node.PropagateRemoveModifier(_createdModifiers[i]);
                }
                IsDirty = false;
            }
        }

        protected override void HandleDispose() {
            // Only drops the list; no removal is spread through the node here.
            _createdModifiers.Clear();
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args) {
            // Unused
        }

        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args) {
            // Unused
        }

        public override void ApplyGlobalModifiers() {
            // Not Applicable
        }

    }
}
