/*
 * Component used on both server and client that exposes the faction stored in its overridable
 * data. Its interaction and trigger handlers do nothing.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class CommonFactionComponent : AbstractMapEntityComponent<FactionComponentOverridableData,EmptyMapEntityComponentStaticData, CommonFactionComponent>, IServerMapEntityComponent, IClientMapEntityComponent, IFactionComponent
	{
		public FactionReference Faction => OverridableData.Faction;
		
		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
		}
	}
}
