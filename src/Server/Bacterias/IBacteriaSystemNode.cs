/*
 * One node of the bacteria graph, tied to a bacteria owner and linked to other nodes through
 * inherited and directed relations. Modifiers go through PropagateApplyModifier and
 * PropagateRemoveModifier, and settable callbacks cover apply and remove. The global and
 * inheritance passes, rebuild handling and event delivery each receive a change set.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteriaSystemNode
    {
        /// <summary>
        /// Both callbacks receive the node as well as the modifier, so one handler can serve many
        /// nodes.
        /// </summary>
        Action<IBacteriaSystemNode, IBacteriaModifier> OnApplyModifier { get; set; }
        Action<IBacteriaSystemNode, IBacteriaModifier> OnRemoveModifier { get; set; }

        /// <summary>
        /// Relations are added one node at a time through AddInheritedRelation and
        /// AddDirectedRelation and are read back through these lists.
        /// </summary>
        List<IBacteriaSystemNode> InheritedRelations { get; }
        List<IBacteriaSystemNode> DirectedRelations { get; }
        IBacteriaOwner Owner { get; }

        void PropagateApplyModifier(IBacteriaModifier modifier);
        void PropagateRemoveModifier(IBacteriaModifier modifier);

        void AddInheritedRelation(IBacteriaSystemNode node);
        void AddDirectedRelation(IBacteriaSystemNode node);

        void ApplyGlobalModifiers(IBacteriaSystemChangeSet changeSet);
        void ApplyInheritanceModifiers(IBacteriaSystemChangeSet changeSet);
        void RemoveAllModifiers();

        void HandleBacteriaSystemRebuilt(IBacteriaSystemChangeSet changeSet);

        void OnBacteriaBattleEvent(BacteriaBattleEventType type, object args, IBacteriaSystemChangeSet changeSet);
        void OnBacteriaAdventureEvent(BacteriaAdventureEventType type, object args, IBacteriaSystemChangeSet changeSet);
    }
}
