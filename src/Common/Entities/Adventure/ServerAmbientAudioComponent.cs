/*
 * Server ambient audio component; its interaction and trigger handlers are empty, leaving only the
 * shared audio-key behaviour.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure 
{
	public class ServerAmbientAudioComponent : CommonAmbientAudioComponent, IServerMapEntityComponent
   {
      public void HandleInteractResult(int interactorId, IMapEntityResult result)
      {
      }

      public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
      {
      }
   }
}
