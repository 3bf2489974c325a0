/*
 * Clears the modifiers of a modifiable stat set; IModifiableStats inherits it.
 */
namespace SongsOfConquest.Common
{
	public interface IPurgeModifiableStats
	{
		void PurgeModifiableStats();
	}
}
