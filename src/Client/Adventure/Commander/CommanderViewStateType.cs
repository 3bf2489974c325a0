/*
 * Lists the two commander view states; ICommanderViewState.StateToHandle and
 * ICommanderViewStateHandler.ChangeState both use these values.
 */
namespace SongsOfConquest.Client.Adventure.Commander
{
	public enum CommanderViewStateType
	{
		Idle,
		Move
	}
}
