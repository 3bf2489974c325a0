/*
 * Server-side AI information component whose lifecycle hooks and result handlers all have empty
 * bodies.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure.Ai
{
   public class ServerAiInformationComponent : CommonAiInformationComponent, IServerMapEntityComponent
   {
      /// <summary>
      /// Overridden with an empty body, so no base initialisation runs for this component.
      /// </summary>
      public override void Initialize()
      {
      }

      public override void Dispose()
      {
      }

      public void HandleInteractResult(int interactorId, IMapEntityResult result)
      {
      }

      public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
      {
      }
   }
}
