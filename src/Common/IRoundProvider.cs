/*
 * Gets or replaces the current AdventureRound data.
 */
using SongsOfConquest.Server.Adventure;

namespace SongsOfConquest.Common
{
	public interface IRoundProvider
	{
		AdventureRound RoundData { get; set; }
	}
}
