/*
 * Turns a bacteria update into a queued UpdateAdventureBacteriaCommand request on the change set,
 * after checking that no argument is null. The request carries the owner's id, the bacteria and
 * the owner's type; the method itself changes no gamestate.
 */
using System;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using Zenject;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
    public class AdventureBacteriaUpdater : IBacteriaUpdater
    {
        [Inject]
        public AdventureBacteriaUpdater()
        {
        }

        public void UpdateBacteria(IBacteriaOwner bacteriaOwner, BacteriaReference bacteriaToUpdate, IBacteriaSystemChangeSet changeSet)
        {
            if(bacteriaOwner == null)
            {
                throw new ArgumentNullException("state");
            }

            if(bacteriaToUpdate == null)
            {
                throw new ArgumentNullException(nameof(bacteriaToUpdate));
            }

            if(changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            bacteriaToUpdate.Duration.Clean();
            // GetType gives the owner's concrete runtime type rather than IBacteriaOwner.
            changeSet.AddRequest(new UpdateAdventureBacteriaCommand.Request(bacteriaOwner.Id, bacteriaToUpdate, bacteriaOwner.GetType()));
        }
    }
}
