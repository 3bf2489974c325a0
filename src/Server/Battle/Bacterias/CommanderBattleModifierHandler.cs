/*
 * Sends battle modifiers whose propagation is Commander to the commander linked to the node they
 * start from. ApplyModifier and RemoveModifier follow the same steps. Each checks its arguments
 * and rejects modifiers of any other propagation. Each then calls the base
 * FindNodeInDirectedRelations with the commander state type. The origin, the node found and the
 * modifier then go to the base ApplyInheritance or RemoveInheritance along with the caller's
 * change set.
 */
using System;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class CommanderBattleModifierHandler : AbstractBattleModifierHandler
    {
        /// <summary>
        /// Each modifier's own Propagation is compared with this value, and any mismatch is
        /// rejected, so this handler only processes Commander modifiers.
        /// </summary>
        public override BacteriaPropagation Propagation => BacteriaPropagation.Commander;

        public CommanderBattleModifierHandler(IBacteriaSystem system, ICommonBattleFacade facade) : base(system, facade) { }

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

            // A null result means no related commander node exists. The error then names the
            // runtime type of origin's Owner, so the failing node can be traced.
            var commanderNode = FindNodeInDirectedRelations(origin, typeof(ICommanderState));
            if (commanderNode == null)
                throw new InvalidOperationException($"Cannot apply modifier to commander. Commander was not found in relation to origin! origin: {origin.Owner.GetType().FullName}");

            // The commander node is the target and origin stays the source, so the base class
            // records the modifier as coming from origin.
            ApplyInheritance(origin, commanderNode, modifier, changeSet);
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

            var commanderNode = FindNodeInDirectedRelations(origin, typeof(ICommanderState));
            if (commanderNode == null)
                throw new InvalidOperationException($"Cannot remove modifier to commander. Commander was not found in relation to origin! origin: {origin.Owner.GetType().FullName}");

            // This uses the same lookup as ApplyModifier, so a removal reaches the node an earlier
            // apply reached, as long as origin's relations are unchanged.
            RemoveInheritance(origin, commanderNode, modifier, changeSet);
        }
    }

}
