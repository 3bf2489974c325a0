/*
 * Groups five decision pools, one per object kind; Recycle returns an int, like
 * IDecisionPool.Recycle.
 */
namespace SongsOfConquest.Common.Ai
{
	public interface IAiPool
	{
		IDecisionPool Action { get; }
		IDecisionPool Option { get; }
		IDecisionPool Calculator { get; }
		IDecisionPool Consideration { get; }
		IDecisionPool UtilityCalculation { get; }

		int Recycle();
	}
}
