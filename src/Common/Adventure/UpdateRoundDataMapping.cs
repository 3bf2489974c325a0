/*
 * Pairs a team id with one action that turns that team's ready or in-battle state on or off; both
 * types are marked Serializable.
 */
using System;

namespace SongsOfConquest.Common.Adventure
{
	[Serializable]
	public enum UpdateRoundDataAction : int
	{
		SetTeamAsReady       = 0,
		SetTeamAsNotReady    = 1,
		MarkTeamInBattle     = 2,
		MarkTeamAsNotInBattle= 3
	}

	[Serializable]
	public struct UpdateRoundDataMapping
	{
		public int TeamId;                       
		public UpdateRoundDataAction RoundDataAction;
	}
}
