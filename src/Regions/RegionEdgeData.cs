/*
 * Lazily expands one decoded edge into Length tiles starting at (X, Y); Direction 0 steps along y
 * and any other value steps along x, and Length 0 yields none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Regions
{
	public struct RegionEdgeData
	{
		public uint X, Y, Direction, Length;

		public IEnumerable<Vector2Int> Positions
		{
			get
			{
				for (var j = 0; j < Length; j++)
				{
					Vector2Int pos = new((int)X, (int)Y);
					if (Direction == 0)
					{
						pos.y += j;
					}
					else
					{
						pos.x += j;
					}

					yield return pos;
				}
			}
		}
	}
}
