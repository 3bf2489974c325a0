/*
 * Sends battle modifiers whose propagation is Global to the battle state node linked to their
 * origin, so they act battle-wide. Both methods validate their arguments and reject modifiers with
 * any other propagation. Each then finds the IBattleState node through the base
 * FindNodeInDirectedRelations and passes origin, that node and the modifier to the base
 * ApplyInheritance or RemoveInheritance with the given change set.
 */
using System;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class GlobalBattleModifierHandler : AbstractBattleModifierHandler
    {
        /// <summary>
        /// Each modifier's Propagation must equal this value, or the methods below throw.
        /// </summary>
        public override BacteriaPropagation Propagation => BacteriaPropagation.Global;

        public GlobalBattleModifierHandler(IBacteriaSystem system, ICommonBattleFacade facade) : base(system, facade) { }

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

            // The lookup is keyed on IBattleState. When it is not found, the message reports
            // origin's own runtime type, not its Owner's as in the commander and team handlers.
            var battleNode = FindNodeInDirectedRelations(origin, typeof(IBattleState));
            if (battleNode == null)
                throw new InvalidOperationException($"Cannot apply modifier to battle. IBattleState was not found in relation to origin! origin: {origin.GetType().FullName}");

            // The battle node becomes the target of the inheritance, while origin is passed as the
            // source.
            ApplyInheritance(origin, battleNode, modifier, changeSet);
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

            var battleNode = FindNodeInDirectedRelations(origin, typeof(IBattleState));
            if (battleNode == null)
                throw new InvalidOperationException($"Cannot remove modifier to battle. IBattleState was not found in relation to origin! origin: {origin.GetType().FullName}");

            // Removal repeats the apply lookup, so it targets the battle node found for the same
            // origin.
            RemoveInheritance(origin, battleNode, modifier, changeSet);
        }
    }

}
