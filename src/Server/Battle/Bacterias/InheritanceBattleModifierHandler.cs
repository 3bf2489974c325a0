/*
 * Handles modifiers whose propagation is Inheritance by keeping them on their own origin node. No
 * related node is searched for. After the same null and propagation checks the other battle
 * handlers make, origin is passed as both source and target to the base ApplyInheritance and
 * RemoveInheritance. Because of this, the only failures are bad arguments and a propagation
 * mismatch.
 */
using System;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class InheritanceBattleModifierHandler : AbstractBattleModifierHandler
    {
        /// <summary>
        /// Modifiers reach ApplyModifier or RemoveModifier here only if their Propagation equals
        /// this value, or the checks throw.
        /// </summary>
        public override BacteriaPropagation Propagation => BacteriaPropagation.Inheritance;

        public InheritanceBattleModifierHandler(IBacteriaSystem system, ICommonBattleFacade facade) : base(system, facade) { }

        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if (origin == null)
                throw new ArgumentNullException(nameof(origin));
            if (modifier == null)
                throw new ArgumentNullException(nameof(modifier));
            if (changeSet == null)
                throw new ArgumentNullException(nameof(changeSet));

            if (modifier.Propagation != Propagation)
                throw new InvalidOperationException($"{this.GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");

            // Origin is its own target, so unlike the commander, team and global handlers, this
            // path has no "not found" case.
            ApplyInheritance(origin, origin, modifier, changeSet);
        }
        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if (origin == null)
                throw new ArgumentNullException(nameof(origin));
            if (modifier == null)
                throw new ArgumentNullException(nameof(modifier));
            if (changeSet == null)
                throw new ArgumentNullException(nameof(changeSet));

            if (modifier.Propagation != Propagation)
                throw new InvalidOperationException($"{this.GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");

            // This mirrors ApplyModifier with the same source and target, so removal undoes what
            // apply set up on origin.
            RemoveInheritance(origin, origin, modifier, changeSet);
        }
    }
}
