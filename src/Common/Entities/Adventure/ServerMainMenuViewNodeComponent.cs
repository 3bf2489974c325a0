/*
 * Server main-menu view node; its interaction and trigger handlers do nothing.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerMainMenuViewNodeComponent : CommonMainMenuViewNodeComponent, IServerMapEntityComponent
	{
		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
		}

		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
		}
	}
}
