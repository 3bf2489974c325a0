/*
 * Server-side AI town restrictions component; interaction and trigger results are ignored, so only
 * the shared restriction data matters.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ServerAITownRestrictionsComponent : CommonAITownRestrictionsComponent, IServerMapEntityComponent
   {
      public void HandleInteractResult(int interactorId, IMapEntityResult result)
      {
      }

      public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
      {
      }
   }
}
