/*
 * Server-only placeholder that, on Initialize, asks its overridable data to create content at the
 * entity's position from the instance random seed, then submits a command to destroy its own
 * entity. Creation runs first because it reads Entity.Position and uses the facade before the
 * entity goes away. Interaction and trigger handling do nothing.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerIsRandomTroopDwellingComponent : AbstractAdventureMapEntityComponent<IsRandomTroopDwellingComponentOverridableData,
    EmptyMapEntityComponentStaticData, IIsRandomTroopDwellingComponent>, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor;
        [Inject] private IServerAdventureFacade _adventureFacade;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {

        }

        public override void Initialize()
        {
            OverridableData.Create(_adventureFacade, Entity.Position, _adventureFacade.InstanceRandomSeed);

            var destroyMapEntityCommand = new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None);
            _commandProcessor.ProcessServerRequest(destroyMapEntityCommand);
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
