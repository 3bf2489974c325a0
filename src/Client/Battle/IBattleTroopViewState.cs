/*
 * Extends IState with enter, update, pre-exit and exit hooks, an IsFinished flag, and the
 * BattleTroopViewStateType that the state handles.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Battle
{
	public interface IBattleTroopViewState : IState
	{
		BattleTroopViewStateType StateToHandle { get; }
		void HandleEnter();
		void HandleUpdate();
		void HandlePreExit();
		void HandleExit();
		bool IsFinished { get; }
	}
}
