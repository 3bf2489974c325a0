/*
 * Responds to a troop's death in an active battle by giving every troop of the opposing team a
 * bonus attack damage bacteria. The bacteria lasts three battle rounds. Only damage responses
 * whose size after damage is zero or less get past the first check. Nothing happens when
 * GetAllAlliesOf returns no troops for the dead troop.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.ServerSystem;
using System.Linq;

namespace SongsOfConquest.Server.Battle
{
	public class BuffTroopsOnEnemyDeathReactiveSystem : AbstractReactiveSystem
	{
		private IServerCommandProcessor _commandProcessor;
		private IServerBattleFacade _battleFacade;

		public BuffTroopsOnEnemyDeathReactiveSystem(
			IServerCommandProcessor commandProcessor,
			IServerBattleFacade battleFacade)
		{
			_commandProcessor = commandProcessor;
			_battleFacade = battleFacade;
		}


		public override void HandleResponseExecuted(ICommandResponse response)
		{
			if (!_battleFacade.IsBattleActive || response is not DamageBattleTroopCommand.Response damageResponse || damageResponse.Damage.SizeAfter > 0)
			{
				return;
			}

			IBattleTroopState deceasedTroop = _battleFacade.Troops.Get(damageResponse.Damage.StateId);
			if (_battleFacade.Troops.GetAllAlliesOf(deceasedTroop).Any() == false)
			{
				return;
			}

			// Every enemy of the dead troop's team gets an identical entry, and all entries go out
			// in a single request. t.GetType() passes the runtime type of each troop state object.
			AddBacteriaCommandEntry[] bacteriaEntries = _battleFacade.Troops.GetAllEnemiesOf(deceasedTroop.TeamId)
				.Select(t => new AddBacteriaCommandEntry(
					t.Id,
					t.GetType(),
					BacteriaTypes.TroopBacteriaBonusAttackDamage,
					new BacteriaDuration(BacteriaDurationType.BattleRound, 3)
				))
				.ToArray();

			_commandProcessor.ProcessServerRequest(new AddBattleBacteriaCommand.Request(bacteriaEntries));
		}
	}
}
