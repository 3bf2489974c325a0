/*
 * Declares lobby commands shared by client and server: joining a team with a nickname and army,
 * setting troop placements, and an OnCommand callback that receives ICommandResponse values.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using System;

namespace SongsOfConquest.Common.BattleOnly
{
	public interface ICommonCommandsBattleOnlyLobbyFacade
	{
		Action<ICommandResponse> OnCommand { get; set; }

		public void JoinTeam(int teamId, string nickname, BattleOnlyArmyDefinition armyDefinition);

		public void SetPlacements(BattleTroopPlacementDefinition[] placements);
	}
}
