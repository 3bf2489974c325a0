/*
 * Times when a random event is checked; YourTurn is 0 and Undefined 5.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Adventure
{
	public enum RandomEventEvaluationTrigger
	{
		YourTurn           = 0,
		Undefined          = 5
	}
}
