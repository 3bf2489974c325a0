/*
 * Helpers over a MapFormat's row-major tile arrays, where tile (x, y) lives at x + y * width. They
 * convert between points and indices, copy a map through JSON, and reset a tile's elevation from
 * nearby water. Crop and Padding rewrite every listed per-tile byte array to the same new size and
 * move entities and SeedOffset to match. Any per-tile array left out of them would no longer match
 * Metadata.Size.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	public static class MapFormatExtensions
	{
		/// <summary>
		/// Copies by a JSON round trip, so only what the serializer writes survives into the copy.
		/// </summary>
		public static MapFormat Copy(this MapFormat map, IJsonSerializer jsonSerializer)
		{
			return jsonSerializer.FromJson<MapFormat>(jsonSerializer.ToJson(map));
		}

		/// <summary>
		/// A null map logs an error and yields 0 rather than throwing.
		/// </summary>
		public static int PointToIndex(this MapFormat map, Vector2Int point)
		{
			if (map == null)
			{
				Debug.LogError($"Trying to get the index of a map by sending in a null map! Returning 0. point:{point}");
				return 0;
			}

			return PointToIndex(point, map.Metadata.Size.x, map.Metadata.Size.y);
		}

		/// <summary>
		/// Clamps the point into the map before indexing, so off-map points land on the nearest
		/// edge tile. With width 10, point (-3, 4) gives index 40 and (12, 4) gives 49.
		/// </summary>
		private static int PointToIndex(Vector2Int point, int mapWidth, int mapHeight)
		{
			var x = Mathf.Max(0, Mathf.Min(mapWidth - 1, point.x));
			var y = Mathf.Max(0, Mathf.Min(mapHeight - 1, point.y));
			return x + y * mapWidth;
		}

		public static Vector2Int IndexToPoint(this MapFormat map, int index)
		{
			return IndexToPoint(index, map.Metadata.Size.x);
		}
		
		/// <summary>
		/// Inverse of the row-major layout, with no bounds check: width 10, index 47 gives (7, 4).
		/// </summary>
		private static Vector2Int IndexToPoint(int index, int mapWidth)
		{
			var y = index / mapWidth;
			return new Vector2Int(index % mapWidth, y);
		}

		/// <summary>
		/// Unlike PointToIndex this does no clamping, so it can reject off-map points.
		/// </summary>
		public static bool IsPointWithinMap(this MapFormat map, Vector2Int point)
		{
			return point.x >= 0 && point.y >= 0 && point.x < map.Metadata.Size.x && point.y < map.Metadata.Size.y;
		}

		/// <summary>
		/// All sizes are bytes, and the old width is cast to byte. The window must lie within the
		/// source rows, or Array.Copy in ResizeByteArray throws. SeedOffset gains the crop origin,
		/// so it tracks where the new (0, 0) sat.
		/// </summary>
		public static void Crop(this MapFormat map, byte x, byte y, byte width, byte height)
		{
			var oldWidth = (byte)map.Metadata.Size.x;
			map.Metadata.Size = new Vector2Int(width, height);
			map.Metadata.SeedOffset += new Vector2Int(x, y);

			map.Contents.ThemesArray = ResizeByteArray(map.Contents.ThemesArray, oldWidth, x, y, width, height);
			map.Contents.TypesArray = ResizeByteArray(map.Contents.TypesArray, oldWidth, x, y, width, height);
			map.Contents.CustomTypesArray = ResizeByteArray(map.Contents.CustomTypesArray, oldWidth, x, y, width, height);
			map.Contents.ElevationsArray = ResizeByteArray(map.Contents.ElevationsArray, oldWidth, x, y, width, height);
			map.Contents.DecorationsArray = ResizeByteArray(map.Contents.DecorationsArray, oldWidth, x, y, width, height);
			map.Contents.EffectsArray = ResizeByteArray(map.Contents.EffectsArray, oldWidth, x, y, width, height);
			map.Contents.WaterArray = ResizeByteArray(map.Contents.WaterArray, oldWidth, x, y, width, height);
			map.Contents.StandaloneDecorationsArray = ResizeByteArray(map.Contents.StandaloneDecorationsArray, oldWidth, x, y, width, height);
			map.Contents.VariationsArray = ResizeByteArray(map.Contents.VariationsArray, oldWidth, x, y, width, height);
			map.Contents.RoadsArray = ResizeByteArray(map.Contents.RoadsArray, oldWidth, x, y, width, height);
			map.Contents.BridgesArray = ResizeByteArray(map.Contents.BridgesArray, oldWidth, x, y, width, height);
			
			// Entities outside the window are removed, and the index does not advance on a
			// removal. Kept entities are shifted into window coordinates.
			for (var i = 0; i < map.Contents.MapEntities.Count;)
			{
				var entity = map.Contents.MapEntities[i];
				var relativePosition = new Unity.Mathematics.int2(entity.X - x, entity.Y - y);
				if (relativePosition.x < 0 || relativePosition.y < 0 || relativePosition.x >= width || relativePosition.y >= height)
				{
					map.Contents.MapEntities.RemoveAt(i);
					continue;
				}

				entity.X -= x;
				entity.Y -= y;
				i++;
			}
		}

		/// <summary>
		/// Copies height rows of width bytes each. With source width 10, a 4x2 crop at (2, 3)
		/// copies from index 32 to 0 and from 42 to 4.
		/// </summary>
		private static byte[] ResizeByteArray(byte[] bytesToResize, byte sourceWidth, byte x, byte y, byte width, byte height)
		{
			var newArray = new byte[width * height];
			for (var i = 0; i <= height - 1; i++)
			{
				var sourceIndex = (y + i) * sourceWidth + x;
				var targetIndex = i * width;
				Array.Copy(bytesToResize, sourceIndex, newArray, targetIndex, width);
			}

			return newArray;
		}

		/// <summary>
		/// Grows the map on all sides, filling new tiles from the nearest original edge tile, and
		/// subtracts the centring offset from SeedOffset.
		/// </summary>
		public static void Padding(this MapFormat map, int padding)
		{
			var sourceWidth = (byte)map.Metadata.Size.x;
			var sourceHeight = (byte)map.Metadata.Size.y;
			var newWidthInt = map.Metadata.Size.x + padding * 2;
			var newHeightInt = map.Metadata.Size.y + padding * 2;

			// Each dimension grows by twice the padding, capped at 255. Width 100 with padding 10
			// gives 120 and offset 10, while width 250 gives 255 and offset 2.
			var newWidth = (byte)Mathf.Min(255, newWidthInt, Mathf.Max(16, newWidthInt));
			var newHeight = (byte)Mathf.Min(255, newHeightInt, Mathf.Max(16, newHeightInt));

			// Half the size difference, the offset PadArray uses to centre the tiles.
			var offset = new Vector2Int((newWidth - sourceWidth) / 2, (newHeight - sourceHeight) / 2);

			map.Metadata.SeedOffset -= offset;
			map.Metadata.Size = new Vector2Int(newWidth, newHeight);

			map.Contents.ThemesArray = PadArray(map.Contents.ThemesArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.TypesArray = PadArray(map.Contents.TypesArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.CustomTypesArray = PadArray(map.Contents.CustomTypesArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.ElevationsArray = PadArray(map.Contents.ElevationsArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.DecorationsArray = PadArray(map.Contents.DecorationsArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.EffectsArray = PadArray(map.Contents.EffectsArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.WaterArray = PadArray(map.Contents.WaterArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.StandaloneDecorationsArray = PadArray(map.Contents.StandaloneDecorationsArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.VariationsArray = PadArray(map.Contents.VariationsArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.RoadsArray = PadArray(map.Contents.RoadsArray, sourceWidth, sourceHeight, newWidth, newHeight);
			map.Contents.BridgesArray = PadArray(map.Contents.BridgesArray, sourceWidth, sourceHeight, newWidth, newHeight);
			
			for (var i = 0; i < map.Contents.MapEntities.Count; i++)
			{
				var entity = map.Contents.MapEntities[i];
				// Entities move by the tiles' offset, so they stay on their tiles when a dimension
				// hits the 255 cap.
				var newX = entity.X + offset.x;
				var newY = entity.Y + offset.y;
				entity.X = (byte)newX;
				entity.Y = (byte)newY;
			}
		}

		/// <summary>
		/// Each target tile reads the source tile at its position minus the offset, clamped into
		/// the source, so border tiles repeat outward. With source width 4 and new width 8, the
		/// offset is 2: target x 0 reads x 0 and target x 7 reads x 3.
		/// </summary>
		private static byte[] PadArray(byte[] bytesToResize, byte sourceWidth, byte sourceHeight, byte newWidth, byte newHeight)
		{
			var newArray = new byte[newWidth * newHeight];

			var offsetX = (newWidth - sourceWidth) / 2;
			var offsetY = (newHeight - sourceHeight) / 2;

			for (var x = 0; x < newWidth; x++)
			{
				for (var y = 0; y < newHeight; y++)
				{
					var targetIndex = PointToIndex(x, y, newWidth);

					var sourceX = x - offsetX;
					var sourceY = y - offsetY;

					if (sourceX < 0) sourceX = 0;
					if (sourceY < 0) sourceY = 0;
					if (sourceX >= sourceWidth) sourceX = sourceWidth - 1;
					if (sourceY >= sourceHeight) sourceY = sourceHeight - 1;

					var sourceIndex = PointToIndex(sourceX, sourceY, sourceWidth);
					newArray[targetIndex] = bytesToResize[sourceIndex];
				}
			}

			return newArray;
		}

		private static int PointToIndex(int x, int y, int width)
		{
			return y * width + x;
		}

		/// <summary>
		/// Falls back to CommanderReference.Random when the array is missing or has no slot for
		/// teamId, such as teamId 3 with an array of length 3.
		/// </summary>
		public static CommanderReference GetStartingWielder(this MapFormat.AdventureMapMetadata metadata, int teamId)
		{
			if (metadata.TeamStartingWielders == null || metadata.TeamStartingWielders.Length < teamId + 1)
			{
				return CommanderReference.Random;
			}

			return metadata.TeamStartingWielders[teamId];
		}

		/// <summary>
		/// Sets the tile's elevation to the most common elevation among water tiles in its 3x3
		/// block, the tile itself included. Ties go to the lowest elevation because only a strictly
		/// larger count replaces the best. With no water around, the elevation becomes 0; water
		/// elevations 2, 2 and 3 give 2.
		/// </summary>
		public static void AverageWaterElevation(this MapFormat map, Vector2Int point)
		{
			var index = PointToIndex(map, point);
			var counts = new int[255];
			TryAdd(Vector2Int.zero);
			TryAdd(new Vector2Int(0, -1));
			TryAdd(new Vector2Int(1, -1));
			TryAdd(new Vector2Int(1, 0));
			TryAdd(new Vector2Int(1, 1));
			TryAdd(new Vector2Int(0, 1));
			TryAdd(new Vector2Int(-1, 1));
			TryAdd(new Vector2Int(-1, 0));
			TryAdd(new Vector2Int(-1, -1));
			byte highest = 0;
			var highestCount = 0;
			for (byte i = 0; i < counts.Length; i++)
			{
				var count = counts[i];
				if (count > highestCount)
				{
					highestCount = count;
					highest = i;
				}
				
			}
			map.Contents.ElevationsArray[index] = highest;
			
			return;

			// PointToIndex clamps, so a neighbour off the map resolves to the nearest edge tile,
			// which can then be counted more than once.
			void TryAdd(Vector2Int offset)
			{
				var tilePoint = point + offset;
				var tileIndex = PointToIndex(map, tilePoint);
				if (tileIndex < 0 || tileIndex >= map.Contents.WaterArray.Length)
					return;
				if (map.Contents.WaterArray[tileIndex] == 0)
					return;
				
				counts[map.Contents.ElevationsArray[tileIndex]]++;
			}
		}
	}
}
