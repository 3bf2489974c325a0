/*
 * Switches commander view state by CommanderViewStateType, exposes PreviousState, and offers a
 * direct revert to idle.
 */
namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewStateHandler
	{
		CommanderViewStateType PreviousState { get; }
		void ChangeState(CommanderViewStateType newState);
		void RevertToIdle();
	}
}
