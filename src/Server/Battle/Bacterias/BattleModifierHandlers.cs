/*
 * Modifier handlers for battle. A shared base answers team and troop-type questions through the
 * battle facade. The all-troops handler applies or removes a modifier on each troop node that
 * passes the base filter, and records each real change in the change set for later conversion into
 * requests.
 */
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Battle;
using System.Collections.Generic;
using SongsOfConquest.Common.Entities;
using Fennelia.UtilityAI;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Common.Bacterias;
using System;
using UnityEngine.Pool;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public abstract class AbstractBattleModifierHandler : AbstractModifierHandler
    {
        private ICommonBattleFacade         _facade;

        public AbstractBattleModifierHandler(IBacteriaSystem bacteriaSystem, ICommonBattleFacade facade) : base(bacteriaSystem)
        {
            _facade = facade;
        }

        /// <summary>
        /// The team lookup is passed on to the facade's bacteria service.
        /// </summary>
        protected override int GetTeamIdForOwner(IBacteriaOwner owner)
        {
            return _facade.Bacterias.GetTeamIdForOwner(owner);
        }

        /// <summary>
        /// True only when the facade finds a troop with the owner's id and that troop is the same
        /// object as the owner, so a non-troop owner sharing the id fails. Its faction, unit and
        /// upgrade must also all match the reference.
        /// </summary>
        protected override bool GetIsTroopOfType(IBacteriaOwner owner, TroopReference troop)
        {
            var battleTroopState = _facade.Troops.Get(owner.Id);

            return battleTroopState != null &&
                   owner == battleTroopState &&
                   battleTroopState.Reference.FactionIndex == troop.FactionIndex &&
                   battleTroopState.Reference.UnitIndex == troop.UnitIndex &&
                   battleTroopState.Reference.UpgradeType == troop.UpgradeType;
        }
    }

    public class AllTroopsBattleModifierHandler : AbstractBattleModifierHandler
    {
        public override BacteriaPropagation Propagation => BacteriaPropagation.AllTroops;

        public AllTroopsBattleModifierHandler
        (
            IBacteriaSystem                                                          system,
            ICommonBattleFacade                                                      facade
        ) : base(system, facade)
        {
        }

        /// <summary>
        /// After checking the arguments and the propagation, it looks at each node whose owner is a
        /// battle troop state and passes IsWithinFilter against the origin's owner. It records an
        /// Apply change only when Apply returns true, so a troop the modifier does not change adds
        /// nothing.
        /// </summary>
        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if (modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            var nodes = FindAllNodesOfType(typeof(IBattleTroopState));

            for (int i = 0; i < nodes.Count; i++)
            {
                var owner = nodes[i].Owner;

                if (IsWithinFilter(origin.Owner, owner, modifier))
                {
                    var wasApplied = modifier.Apply(owner);

                    if (wasApplied)
                        changeSet.AddModifierChange(BacteriaModifierChangeType.Apply, owner, modifier);
                }
            }
        }

        /// <summary>
        /// Mirrors ApplyModifier. A Remove change is recorded only where Remove reports it took
        /// effect, and with no troop nodes nothing is recorded.
        /// </summary>
        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if (modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            var nodes = FindAllNodesOfType(typeof(IBattleTroopState));

            for (int i = 0; i < nodes.Count; i++)
            {
                var owner = nodes[i].Owner;

                if (IsWithinFilter(origin.Owner, owner, modifier))
                {
                    var wasRemoved = modifier.Remove(owner);

                    if (wasRemoved)
                        changeSet.AddModifierChange(BacteriaModifierChangeType.Remove, owner, modifier);
                }
            }
        }
    }
}
