/*
 * Lists the two ways to handle a disconnected team: Kill or SetAsAI.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum DisconnectedTeamDecisionType : int
	{
		Kill     = 0,
		SetAsAI  = 1,
	}
}
