/*
 * Serializable result of an end-turn query: success, and whether a new round began.
 */
using System;

namespace SongsOfConquest.Common
{
	[Serializable]
	public struct QueryEndTurnResult
	{
		public bool Success;
		public bool NewRound;
	}
}
