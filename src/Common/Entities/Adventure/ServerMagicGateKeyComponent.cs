/*
 * On the server, interacting with a magic gate key flips the gate status for the key's color and
 * records the interaction. It then optionally notifies the interacting commander's partnership.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerMagicGateKeyComponent : CommonMagicGateKeyComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor;

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            // Closed becomes Open and any other status becomes Closed. The key's stored status is
            // read before the set-status request runs.
            var newStatus = OverridableData.status == MagicGateStatus.Closed
                ? MagicGateStatus.Open
                : MagicGateStatus.Closed;

            // The request names a color, not this entity, so it sets the gate status by the color
            // held in static data.
            var request = new SetMagicGateStatusCommand.Request()
            {
                color = StaticData.color,
                status = newStatus
            };
            _commandProcessor.ProcessServerRequest(request);

            var register = new RegisterMapEntityInteractionCommand.Request(interactorId, Entity.Id);
            _commandProcessor.ProcessServerRequest(register);

            if (OverridableData.DisplayStatusChangedMessage)
            {
                var magicGateMessage =
                    new MagicGateNotificationCommand.Request()
                    {
                        CommanderId = interactorId, MapEntityId = Entity.Id, Color = StaticData.color,
                        Status = newStatus
                    };
                _commandProcessor.ProcessServerRequest(magicGateMessage);
            }
        }
    }
}
