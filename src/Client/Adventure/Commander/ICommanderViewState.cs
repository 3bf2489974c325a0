/*
 * Extends IState with enter, update and exit hooks, plus the CommanderViewStateType value that
 * each state handles.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewState : IState
	{
		CommanderViewStateType StateToHandle { get; }
		void HandleEnter();
		void HandleUpdate();
		void HandleExit();
	}
}
