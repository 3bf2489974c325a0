using System;

namespace SongsOfConquest.Common.Ai
{
	/// <summary>
	/// For making an object auto poolable
	/// Add this interface when implementing new usage for objects
	/// </summary>
	public interface IGenericAutoPoolable : IDisposable
	{
		/// <summary>
		/// Number of instances created up front when the pool for this type is built.
		/// </summary>
		int InitialPoolCount { get; }
		/// <summary>
		/// Release/Reset attributes of an object, make it ready for new assignment
		/// </summary>
		void Reset();
	}
}
