/*
 * On the server, turns an interaction with a guarded entity into a battle against its guard
 * troops. The entity's custom name key is used when one is set. The request carries two
 * post-battle actions in order: first disable this guarded component, then force an interaction by
 * the same interactor. Trigger results are ignored.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ServerIsGuardedComponent : CommonIsGuardedComponent, IServerMapEntityComponent
	{
		[Inject] private IServerCommandProcessor _commandProcessor;
		
		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
			string name;
			if(!Entity.TryGetCustomNameKey(out name))
				name = Entity.NameKey;
			
			_commandProcessor.ProcessServerRequest(new AttackFakeTroopsCommand.Request(name, Entity.Id, interactorId, GetTroops(), OverridableData.DefendingFaction, Entity.Position, OverridableData.BattleMapName, OverridableData.Surrounding, new []
			{
				new PostBattleAction
				{
					ActionType = PostBattleActionType.DisableIsGuardedComponent,
					MapEntityId = Entity.Id
				}, 
				new PostBattleAction
				{
					ActionType = PostBattleActionType.ForceInteract,
					MapEntityId = Entity.Id,
					InteractorId = interactorId
				}
			}));
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
		}
	}
}
