/*
 * Server-side AI sensor component on the shared base, overriding the lifecycle hooks and exposing
 * handlers for interaction and trigger results.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerAISensorComponent : CommonAISensorComponent
	{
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
