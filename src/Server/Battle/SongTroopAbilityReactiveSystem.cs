/*
 * Keeps a song ability active from its activation until the singer's next turn. Completed
 * activations outside the Song category are ignored. For a song, the turn ends and the troop's
 * song is recorded; when that troop's turn comes round, the song is deactivated as aborted and
 * forgotten. Leaving the battle forgets all songs.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using System.Collections.Generic;
using UnityEngine;


namespace SongsOfConquest.Server.Battle
{
	public class SongTroopAbilityReactiveSystem : AbstractTroopAbilityReactiveSystem
	{
		private ITroopAbilityUtility _troopAbilityUtility;
		private Dictionary<int, TroopAbilityType> _troopsWithSongs = new Dictionary<int, TroopAbilityType>();

		public SongTroopAbilityReactiveSystem(IServerCommandProcessor commandProcessor, IServerBattleFacade battleFacade, ITroopAbilityUtility troopAbilityUtility)
			: base(commandProcessor, battleFacade)
		{
			_troopAbilityUtility = troopAbilityUtility;
		}

		protected override void HandleTroopAbilityActivationCompleted(int troopId, TroopAbilityType troopAbility, Vector2Int position)
		{
			TroopAbilityCategory category = _troopAbilityUtility.GetAbilityDefinition(troopAbility).Category;
			if (category != TroopAbilityCategory.Song)
			{
				return;
			}

			EndCurrentTurn();
			// The indexer keeps one song per troop, so a later song replaces the earlier entry
			// rather than throwing.
			_troopsWithSongs[troopId] = troopAbility;
		}

		protected override void HandleNewTurn(int newTurnTroopId)
		{
			if (_troopsWithSongs.ContainsKey(newTurnTroopId))
			{
				DeactivateTroopAbility(newTurnTroopId, _troopsWithSongs[newTurnTroopId], true);
				_troopsWithSongs.Remove(newTurnTroopId);
			}
		}

		public override void HandleBattleExit()
		{
			_troopsWithSongs.Clear();
		}
	}
}
