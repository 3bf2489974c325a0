/*
 * Shared command layer for the lobby. Public actions build a request and pass it to
 * ProcessRequest, and the subclass decides whether it is sent or run locally. Responses come back
 * through HandleResponseDelegate.
 */
using System;
using SongsOfConquest.Common.Battle;
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Common.BattleOnly
{
	public abstract class CommonCommandsBattleOnlyLobbyFacade : ICommonCommandsBattleOnlyLobbyFacade
	{
		protected abstract void OnResponseExecuted (ICommandResponse r);
		
		protected abstract ValidationResult ValidateRequest(ICommandRequest request);
		protected abstract void ProcessRequest(ICommandRequest request);

		public Action<ICommandResponse> OnCommand { get; set; }

		public void SetPlacements(BattleTroopPlacementDefinition[] placements)
		{
			ProcessRequest(new SetPlacementsBattleOnlyCommand.Request() { Placements = placements });
		}
		
		public void JoinTeam(int teamId, string nickname, BattleOnlyArmyDefinition armyDefinition)
		{
			ProcessRequest(new JoinTeamBattleOnlyCommand.Request(teamId, nickname, armyDefinition));
		}

		protected void HandleResponseDelegate(ICommandResponse r)
		{
			// The subclass hook runs before the OnCommand listeners are notified.
			OnResponseExecuted(r);
			OnCommand.SafeInvoke(r);
		}

	}
}
