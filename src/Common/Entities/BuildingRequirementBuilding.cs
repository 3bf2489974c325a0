/*
 * Names a required building by ushort blueprint id and level, as a mutable value type.
 */
namespace SongsOfConquest.Common.Entities
{
	public struct BuildingRequirementBuilding
	{
		public ushort blueprintId;
		public int level;
	}
}
