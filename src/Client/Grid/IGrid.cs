/*
 * Marks grid points with a GridType, optionally colored, either one point at a time or as point
 * sets around an origin. It also has clear, range-clear and refresh calls and a test for whether a
 * point is in an area.
 */
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
	public interface IGrid
	{
		void Clear();
		void ClearRange();
		void Refresh();
		void Set(int2 point, GridType type);
		void Set(int2 point, GridType type, Color color);
		void Set(int2 origin, int2[] points, GridType type);
		void Set(int2 origin, int2[] points, GridType type, Color color);
		bool IsPointInArea(int2[] area, int2 point);
	}
}
