/*
 * Records a battle bacteria update by queuing an update request in the change set rather than
 * changing the owner's state directly.
 */
using System;
using Zenject;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Entities;
using Fennelia.Collections;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using Fennelia.Pathfinding;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class BattleBacteriaUpdater : IBacteriaUpdater
    {
        [Inject]
        public BattleBacteriaUpdater
        (
        )
        {
        }

        public void UpdateBacteria(IBacteriaOwner bacteriaOwner, BacteriaReference bacteriaToUpdate, IBacteriaSystemChangeSet changeSet)
        {
            if (bacteriaOwner == null)
            {
                throw new ArgumentNullException("state");
            }

            if (bacteriaToUpdate == null)
            {
                throw new ArgumentNullException(nameof(bacteriaToUpdate));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            // The duration is cleaned on the reference before the reference goes into the request.
            bacteriaToUpdate.Duration.Clean();

            // The request carries both the owner's id and its runtime type, so the owner is found
            // by id together with its concrete type.
            changeSet.AddRequest(new UpdateBattleBacteriaCommand.Request(bacteriaOwner.Id, bacteriaToUpdate, bacteriaOwner.GetType()));
        }
    }
}
