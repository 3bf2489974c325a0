/*
 * Adjusts a MapFormat for compatibility, with a flag for save games that defaults to false.
 */
namespace SongsOfConquest.Common.Map
{
	public interface IMapCompatibilityManager
	{
		void EnsureCompatibility(MapFormat map, bool isSaveGame = false);
	}
}
