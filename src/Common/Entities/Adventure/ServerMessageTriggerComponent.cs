/*
 * On the server, a fired message trigger first claims the matching camera focus entity, if one is
 * set, and registers the trigger. It then sends a message response to the interacting team's
 * client only and finally unclaims the focus entity.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerMessageTriggerComponent : CommonMessageTriggerComponent, IServerMapEntityComponent
    {
        [Inject] private IServerAdventureFacade _adventureFacade;
        
        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
            var commander = _adventureFacade.Commanders.Get(interactorId);
            var client = _adventureFacade.Teams.GetClientForTeam(commander.TeamId);

            IMapEntity cameraFocusTarget = null;
            if (OverridableData.Camera.TargetType == CameraFocusPointTargetType.Point)
            {
                // Among entities that have both a camera focus and a claimable component, looks
                // for the one whose camera focus name equals the configured reference.
                // SingleOrDefault gives null when nothing matches and throws when more than one
                // does.
                cameraFocusTarget =
                    _adventureFacade.MapEntities.All
                        .Where(x => x.HasComponent<ICameraFocusPointComponent>() && x.HasComponent<IClaimableComponent>())
                        .SingleOrDefault(x => x.GetComponent<ICameraFocusPointComponent>().Name == OverridableData.Camera.reference);
            }

            if (cameraFocusTarget != null)
            {
                // The claim and the unclaim bracket the message, so the focus entity is claimed
                // only around the queued message response.
                responseBuilder.Add(
                    new ClaimMapEntityCommand.Request(interactorId, cameraFocusTarget.Id, ClaimMapEntityAction.UtilityClaim));
            }

            responseBuilder.Add(new RegisterMapEntityTriggerCommand.Request(interactorId, Entity.Id, identifier: null));
            // Falls back to -1 when the commander lookup returns null.
            int interactingTeamId = _adventureFacade.Commanders.Get(interactorId)?.TeamId ?? -1;
            responseBuilder.Add(new MessageCommand.Response()
            {
                InteractingCommanderId = interactorId,
                InteractingCommanderTeamId = interactingTeamId,
                TriggerEntityId = Entity.Id,
            }, ResponseProcessType.NonHost, new[] { client });

            if (cameraFocusTarget != null)
            {
                responseBuilder.Add(new UnclaimMapEntityCommand.Request(cameraFocusTarget.Id));
            }
            
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            
        }
    }
}
