/*
 * Server side of the random resource pickup. When initialized, it replaces itself with a concrete
 * resource entity. The entity type is chosen by GetRandomFormat from the position and instance
 * seed, so Create in the overridable data gives the same choice for the same inputs.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerIsRandomResourcePickupComponent : AbstractAdventureMapEntityComponent<IsRandomResourcePickupComponentOverridableData, EmptyMapEntityComponentStaticData, IIsRandomResourcePickupComponent>, IServerMapEntityComponent
    {
        [Zenject.Inject] private IServerCommandProcessor _commandProcessor;
        [Zenject.Inject] private IServerAdventureFacade _adventureFacade;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public override void Initialize()
        {
            var mapEntityFormat = OverridableData.GetRandomFormat(Entity.Position, _adventureFacade.InstanceRandomSeed);
            var state = _adventureFacade.MapEntities.CreateState(mapEntityFormat);

            // The new entity state is broadcast as a create response rather than added directly to
            // the facade.
            _commandProcessor.ProcessServerResponse(new CreateAdventureMapEntityCommand.Response((MapEntityState)state));

            // The random placeholder removes itself only after its replacement has been sent.
            _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id));
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
