/*
 * Sets point sets around an origin using terrain settings and an optional color, with clear and
 * refresh calls.
 */
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
	public interface IGridTerrainRenderer
	{
		void Clear();
		void Set(int2 origin, int2[] points, GridTerrainSettings settings);
		void Set(int2 origin, int2[] points, GridTerrainSettings settings, Color color);
		void Refresh();
	}
}
