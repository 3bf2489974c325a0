/*
 * Battle counterpart of the adventure remover. It throws ArgumentNullException for any null
 * argument, then queues a RemoveBattleBacteriaCommand request with the owner's Id, runtime type
 * and bacteria on the change set. The state itself is left untouched until that request runs.
 */
using System;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using Zenject;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class BattleBacteriaRemover : IBacteriaRemover
    {
        /// <summary>
        /// Zenject uses this parameterless constructor; the class holds no state.
        /// </summary>
        [Inject]
        public BattleBacteriaRemover()
        {
        }

        public void RemoveBacteriaFromState(IBacteriaOwner state, BacteriaReference bacteriaToRemove, IBacteriaSystemChangeSet changeSet)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            if (bacteriaToRemove == null)
            {
                throw new ArgumentNullException(nameof(bacteriaToRemove));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }
            
            changeSet.AddRequest(new RemoveBattleBacteriaCommand.Request(state.Id, state.GetType(), bacteriaToRemove));
        }
    }
}
