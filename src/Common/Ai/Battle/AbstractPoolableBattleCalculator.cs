/*
 * Empty abstract subclass of the poolable calculator that serves as the battle pool's calculator
 * type.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Common.Ai.Battle
{
	public abstract class AbstractPoolableBattleCalculator : AbstractPoolableCalculator
	{
	}
}
