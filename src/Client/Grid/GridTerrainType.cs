/*
 * Lists terrain grid draw styles; Filled aliases Fill, so the two compare equal.
 */
namespace SongsOfConquest.Client.Grid
{
	public enum GridTerrainType
	{
		Fill,
		Edges,
		Filled = Fill,
	}
}
