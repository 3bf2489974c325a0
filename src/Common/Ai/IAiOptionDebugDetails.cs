/*
 * Gives an AI option's name and a details object for debug display.
 */
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Common.Ai
{
	public interface IAiOptionDebugDetails
	{
		IDetails DebugDetails { get; }
		string Name { get; }
	}
}
