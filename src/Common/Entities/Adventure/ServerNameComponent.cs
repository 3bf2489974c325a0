/*
 * On the server, a name component whose name key is empty at initialization gets a generated name.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerNameComponent : CommonNameComponent, IServerMapEntityComponent
    {
        [Inject] private IMapEntityNameGenerator _mapEntityNameGenerator;
        [Inject] private IServerCommandProcessor _serverCommandProcessor;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        public override void Initialize()
        {
            // Null data is skipped. A generated name is set locally and also sent in a rename
            // request that carries this entity's id.
            if (OverridableData != null && string.IsNullOrEmpty(OverridableData.NameKey))
            {
                var newName = _mapEntityNameGenerator.GetNameOf(Entity);
                NameKey = newName;
                _serverCommandProcessor.SendRequest(new NameComponentRenameCommand.Request()
                {
                    MapEntityId = Entity.Id,
                    Name = newName
                });
            }
        }
    }
}
