/*
 * Server side of commander storage. After an interaction, it asks the server to store the
 * commander in this building, but only when the owning team has AI turned off.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities.Adventure;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Zenject;


namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerCommanderStorageComponent : CommonCommanderStorageComponent, IServerMapEntityComponent
	{
		[Inject] private IServerCommandProcessor _commandProcessor;

		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
			ITeamState teamState = AdventureFacade.Teams.Get(AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id));
			// A missing team gives null here, which is not OFF, so no request is sent.
			if (teamState?.AiMode == AiMode.OFF)
			{
				_commandProcessor.ProcessServerRequest(new StoreCommanderInBuildingCommand.Request(interactorId, Entity.Id));
			}
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
		}
	}
}
