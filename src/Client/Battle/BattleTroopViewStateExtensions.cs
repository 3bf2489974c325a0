/*
 * Casts a plain IState to IBattleTroopViewState to call HandlePreExit; any other state throws
 * InvalidCastException.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Battle
{
	public static class BattleTroopViewStateExtensions
	{
		public static void HandlePreExit(this IState state)
		{
			((IBattleTroopViewState)state).HandlePreExit();
		}
	}
}
