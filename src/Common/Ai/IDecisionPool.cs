using System;

namespace SongsOfConquest.Common.Ai
{
	/// <summary>
	/// Hands out poolable objects by runtime type or by generic type, and reports total, active and
	/// inactive counts.
	/// </summary>
	public interface IDecisionPool
	{
		IGenericAutoPoolable Take(Type type);
		T Take<T>() where T : class, IGenericAutoPoolable;

		int Recycle();

		public int GetTotalCount();
		public int GetActiveCount();
		public int GetInactiveCount();
	}
}
