/*
 * Clears mod-added troops and adds them one definition at a time.
 */
using SongsOfConquest.Common.Gamestate.Unit;

namespace SongsOfConquest.Common
{
	public interface ITroopManifest
	{
		void ClearModTroops();
		void AddModTroop(IUnitDefinition troop);
	}
}
