/*
 * Icon kinds used in minimap previews.
 */
#region

using SongsOfConquest.Common;

#endregion

namespace SongsOfConquest.Common
{
	public enum MiniMapPreviewIconType
	{
		Town,
		LargeSettlement,
		SmallSettlement,
		SpawnPoint,
		Misc
	}
}
