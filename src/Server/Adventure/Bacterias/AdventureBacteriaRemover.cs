/*
 * Removes a bacteria from an adventure-map owner by queuing a RemoveAdventureBacteriaCommand
 * request on the given change set instead of changing the state directly. Each argument is checked
 * first, and a null one throws ArgumentNullException before anything is queued. The request
 * carries the owner's Id and runtime type along with the bacteria reference.
 */
using System;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using Zenject;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
    public class AdventureBacteriaRemover : IBacteriaRemover
    {
        [Inject]
        public AdventureBacteriaRemover()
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
            
            changeSet.AddRequest(new RemoveAdventureBacteriaCommand.Request(state.Id, state.GetType(), bacteriaToRemove));
        }
    }
}
