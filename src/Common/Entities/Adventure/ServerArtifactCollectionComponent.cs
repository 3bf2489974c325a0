/*
 * Server handling of a pile of artifacts: when an interaction result arrives, each contained
 * artifact is picked up by the interactor, and the entity is then destroyed.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ServerArtifactCollectionComponent : CommonArtifactCollectionComponent, IServerMapEntityComponent
   {
      [Inject]
      private IServerCommandProcessor _commandProcessor;

      public void HandleInteractResult(int interactorId, IMapEntityResult result)
      {
         // Sends one pickup request per id, in array order; an empty pile sends none but is still
         // destroyed.
         foreach (var artifact in OverridableData.ContainedArtifacts)
         {
            _commandProcessor.ProcessServerRequest(new PickupArtifactCommand.Request(artifact, interactorId));
         }
         // The destroy request comes last, after every pickup request has been processed.
         _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id,
            DestroyReason.None));
      }

      public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
      {
      }
   }
}
