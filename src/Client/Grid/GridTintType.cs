/*
 * Lists Fill and Edges tint styles, matching GridTerrainType without its Filled alias.
 */
namespace SongsOfConquest.Client.Grid
{
	public enum GridTintType
	{
		Fill,
		Edges
	}
}
