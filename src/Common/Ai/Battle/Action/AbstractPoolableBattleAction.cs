/*
 * Empty abstract base that places poolable AI actions on the battle side.
 */
using SongsOfConquest.Common.Ai.Battle.Action;

namespace SongsOfConquest.Common.Ai.Battle.Action
{
	public abstract class AbstractPoolableBattleAction : AbstractPoolableAiAction
	{
	}
}
