/*
 * Server counterpart of the agnostic town component, bound to its data type. It reacts to neither
 * interaction nor trigger results; the concrete town is built separately by
 * AgnosticTownComponentOverridableData.Create.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure 
{
	public class ServerAgnosticTownComponent : AbstractAdventureMapEntityComponent<AgnosticTownComponentOverridableData, EmptyMapEntityComponentStaticData, IAgnosticTownComponent>, IServerMapEntityComponent
   {
      public void HandleInteractResult(int interactorId, IMapEntityResult result)
      {
      }

      public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
      {
      }
   }
}
