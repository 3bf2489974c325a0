/*
 * Immutable pair identifying a troop's parent by type and id.
 */
using Fennelia.GameConfig;

namespace SongsOfConquest.Common
{
	public struct TroopParentData
	{
		public readonly TroopParentType Type;
		public readonly int Id;

		public TroopParentData(TroopParentType type, int id)
		{
			Id = id;
			Type = type;
		}
	}
}
