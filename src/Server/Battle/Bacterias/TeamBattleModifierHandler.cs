/*
 * Sends battle modifiers whose propagation is Team to the team node linked to their origin.
 * ApplyModifier and RemoveModifier both check for null arguments and a matching propagation. Each
 * then finds the node for ITeamState through the base FindNodeInDirectedRelations and hands
 * origin, team node and modifier to the base ApplyInheritance or RemoveInheritance with the
 * caller's change set.
 */
using System;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class TeamBattleModifierHandler : AbstractBattleModifierHandler
    {
        /// <summary>
        /// Incoming modifiers must carry this propagation, or both methods throw
        /// InvalidOperationException.
        /// </summary>
        public override BacteriaPropagation Propagation => BacteriaPropagation.Team;

        public TeamBattleModifierHandler(IBacteriaSystem system, ICommonBattleFacade facade) : base(system, facade) { }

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

            // When no team node is linked to origin, the error includes the runtime type of
            // origin's Owner, which helps find the node that lacks a team.
            var teamNode = FindNodeInDirectedRelations(origin, typeof(ITeamState));
            if (teamNode == null)
                throw new InvalidOperationException($"Cannot apply modifier to team. Team was not found in relation to origin! origin: {origin.Owner.GetType().FullName}");

            // The team node is the target, so the modifier applies at team level while origin
            // stays recorded as the source.
            ApplyInheritance(origin, teamNode, modifier, changeSet);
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

            var teamNode = FindNodeInDirectedRelations(origin, typeof(ITeamState));
            if (teamNode == null)
                throw new InvalidOperationException($"Cannot apply modifier to team. Team was not found in relation to origin! origin: {origin.Owner.GetType().FullName}");

            // Removal targets the team node found by the same lookup as apply, so it matches the
            // earlier apply for an unchanged origin.
            RemoveInheritance(origin, teamNode, modifier, changeSet);
        }
    }

}
