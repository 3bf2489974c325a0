/*
 * Empty abstract base that types the calculators held by the adventure AI's calculator pool.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
	public abstract class AbstractPoolableAdventureCalculator : AbstractPoolableCalculator
	{
	}
}
