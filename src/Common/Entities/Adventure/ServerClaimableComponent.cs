/*
 * Server-side result of interacting with a claimable entity. Either it sends a claim command, or,
 * when changes are locked, it ignores the interaction or marks the entity broken according to
 * NoChangeClaimMode.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Newtonsoft.Json.Linq;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Entities;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerClaimableComponent : CommonClaimableComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            if (OverridableData.AllowChangesDuringGamePlay)
            {
                // The claim request carries the interacting commander and this entity, and asks
                // for the Claim action.
                _commandProcessor.ProcessServerRequest(new ClaimMapEntityCommand.Request(interactorId, Entity.Id, ClaimMapEntityAction.Claim));
            }
            else
            {
                switch (OverridableData.NoChangeClaimMode)
                {
                    case NoChangeClaimMode.Ignore:
                        // Do nothing
                        break;
                    case NoChangeClaimMode.Break:
                        // Break sends a request marking this entity as broken instead of changing
                        // its owner.
                        _commandProcessor.ProcessServerRequest(new MapEntityIsBrokenCommand.Request()
                        {
                            MapEntityId = Entity.Id,
                            IsBroken = true
                        });
                        break;
                    default:
                        // Any mode other than Ignore or Break throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
