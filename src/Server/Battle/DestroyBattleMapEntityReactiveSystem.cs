using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Server.ServerSystem;
using System.Collections.Generic;

namespace SongsOfConquest.Server.Battle
{
	/// <summary>
	/// Based on the FlagBattleMapEntityForDestructionCommand command to trigger the <see cref="DestroyBattleMapEntityCommand"/>.
	/// Each update will trigger the destruction of a single map entity. Done this way to avoid assigning
	/// the same position the several map object.
	/// </summary>
	public class DestroyBattleMapEntityReactiveSystem : AbstractReactiveSystem
	{
		private IServerCommandProcessor _commandProcessor;
		private IServerBattleFacade _battleFacade;
		private Queue<int> _mapEntitiesToDestroy = new Queue<int>();

		public DestroyBattleMapEntityReactiveSystem(
			IServerCommandProcessor commandProcessor,
			IServerBattleFacade battleFacade)
		{
			_commandProcessor = commandProcessor;
			_battleFacade = battleFacade;
		}

		/// <summary>
		/// Only records the id here; the destroy request itself is sent from HandleUpdate so that
		/// several flags in one frame do not resolve together.
		/// </summary>
		public override void HandleResponseExecuted(ICommandResponse response)
		{
			if (!_battleFacade.IsBattleActive)
			{
				return;
			}

			if (response is FlagBattleMapEntityForDestructionCommand.Response flagResponse)
			{
				// A duplicate flag for the same entity is queued twice and would produce two
				// destroy requests.
				_mapEntitiesToDestroy.Enqueue(flagResponse.MapEntityId);
			}
		}

		/// <summary>
		/// At most one entity is destroyed per update, in flag order, so a queue of 3 ids takes 3
		/// updates to drain.
		/// </summary>
		public override void HandleUpdate()
		{
			if (_mapEntitiesToDestroy.Count > 0)
			{
				int mapEntityIdToDestroy = _mapEntitiesToDestroy.Dequeue();
				_commandProcessor.ProcessServerRequest(new DestroyBattleMapEntityCommand.Request(mapEntityIdToDestroy));
			}
		}
	}
}
