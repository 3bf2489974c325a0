/*
 * Stores registry entries, each carrying a team id, and returns them by team and type.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Ai
{
	public interface IAiDataRegistry
	{
		public void Add(IAiRegistryData entry);
		public void Remove(IAiRegistryData entry);
		public IEnumerable<T> GetForTeam<T>(int teamId) where T : IAiRegistryData;
		bool IsEmpty();
		void Clear();
	}
}
