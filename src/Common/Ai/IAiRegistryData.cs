/*
 * Registry entry that carries the owning team's id for per-team lookups.
 */
namespace SongsOfConquest.Common.Ai
{
	public interface IAiRegistryData
	{
		int TeamId { get; }
	}
}
