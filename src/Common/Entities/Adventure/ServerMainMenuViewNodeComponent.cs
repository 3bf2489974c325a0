using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.AssetResolving;
using SongsOfConquest.Common.Effects;
using SongsOfConquest.Common.Effects.SideEffectors.AnimateObject;
using SongsOfConquest.Common.Gamestate.Foundry;
using SongsOfConquest.Common.Gamestate.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	/// <summary>
	/// Server side takes no part in interactions; both handlers do nothing.
	/// </summary>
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
