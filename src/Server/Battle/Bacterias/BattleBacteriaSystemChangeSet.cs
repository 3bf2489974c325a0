/*
 * Turns the battle's gathered bacteria changes into battle-specific command requests for the
 * shared change-set base class.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class BattleBacteriaSystemChangeSet : AbstractBacteriaSystemChangeSet
    {
        private ICommonBattleFacade _battleFacade;

        public BattleBacteriaSystemChangeSet
        (
            ICommonBattleFacade battleFacade
        ) :
            base()
        {
            _battleFacade = battleFacade;
        }

        protected override ICommandRequest CreateAddBacteriaCommand(IEnumerable<SongsOfConquest.Common.Bacterias.AddBacteriaCommandEntry> entries)
        {
            return new AddBattleBacteriaCommand.Request(entries.ToArray());
        }

        /// <summary>
        /// Keeps only the changes whose target, found by id and by the type named in the change,
        /// has an owner in the battle facade. It returns null when none remain; otherwise the
        /// request is stamped with the current round and the last end-turn round.
        /// </summary>
        protected override ICommandRequest CreateModifierChangeCommand(List<SongsOfConquest.Common.Bacterias.ModifierChangeSet> changeSets)
        {
            //Remove any changes that aren't relevant to this system
            var relevantChanges = changeSets.Where(x => _battleFacade.Bacterias.GetOwner(x.TargetId, Type.GetType(x.TargetTypeName)) != null).ToArray();

            if (relevantChanges.Length <= 0)
                return null;

            return new ChangeBattleBacteriaModifierCommand.Request(relevantChanges, _battleFacade.Queue.CurrentRound, _battleFacade.Queue.LastEndTurnRound);
        }

        /// <summary>
        /// Each tuple becomes an entry holding the state id, the type's assembly-qualified name and
        /// the bacteria reference.
        /// </summary>
        protected override ICommandRequest CreateRemoveBacteriaCommand(IEnumerable<(int, Type, SongsOfConquest.Common.Bacterias.BacteriaReference)> entries)
        {
            return new RemoveBattleBacteriaCommand.Request(entries.Select(e => new RemoveBattleBacteriaCommand.Entry()
            {
                StateId = e.Item1,
                StateTypeName = e.Item2.AssemblyQualifiedName,
                BacteriaReference = e.Item3
            })
            .ToArray());
        }
    }
}
