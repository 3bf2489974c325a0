/*
 * Server-side troop dwelling. After an interaction it processes a pillage command only when
 * CanPillageOrRepair holds for the interactor, meaning friendly at a pillaged dwelling or
 * unfriendly at an intact one. Trigger results are ignored.
 */
using System;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class ServerTroopDwellingComponent : 
        CommonTroopDwellingComponent, IServerMapEntityComponent
    {
        // INJECT
        [Inject] private IServerCommandProcessor _commandProcessor;

        // INTERFACE METHODS
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            if (CanPillageOrRepair(interactorId))
            {
                // The same request type is sent in both cases, carrying only the interactor id and
                // the entity id.
                _commandProcessor.ProcessServerRequest(new PillageTroopDwellingCommand.Request(interactorId, Entity.Id));
            }
        }
        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
