/*
 * Declares a Width by Height tile grid with eleven byte layers per cell: theme, type, custom type,
 * elevation, decoration, effect, water, standalone decoration, variation, road and bridge. Each
 * layer is read by Vector2Int position or by int index and written only by position. OnChanged is
 * a settable delegate taking an array of positions, and GetSeedOffset returns an int2.
 */
namespace SongsOfConquest.Common.Map
{
	using System;
	using SongsOfConquest.Common.Utilities;
	using SongsOfConquest.Server.Adventure.Map.Provider;
	using Unity.Mathematics;
	using UnityEngine;

	public interface IMap
	{
		LevelType MapType { get; }
		/// <summary>
		/// Assigning this property replaces any handler already set, since it is a delegate
		/// property and not an event.
		/// </summary>
		Action<Vector2Int[]> OnChanged { get; set; }
		int Width { get; }
		int Height { get; }
		byte GetTheme(Vector2Int position);
		byte GetTheme(int index);
		void SetTheme(Vector2Int position, byte value);
		
		/// <summary>
		/// These GetType overloads take a parameter, so they do not clash with object.GetType();
		/// calling GetType() with no argument still returns the System.Type.
		/// </summary>
		byte GetType(Vector2Int position);
		byte GetType(int index);
		void SetType(Vector2Int position, byte value);
		
		byte GetCustomType(Vector2Int position);
		byte GetCustomType(int index);
		void SetCustomType(Vector2Int position, byte value);
		
		byte GetElevation(Vector2Int position);
		byte GetElevation(int index);
		void SetElevation(Vector2Int position, byte value);
		
		byte GetDecoration(Vector2Int position);
		byte GetDecoration(int index);
		void SetDecoration(Vector2Int position, byte value);
		
		byte GetEffect(Vector2Int position);
		byte GetEffect(int index);
		void SetEffect(Vector2Int position, byte value);

		byte GetWater(Vector2Int position);
		byte GetWater(int index);
		void SetWater(Vector2Int position, byte value);

		byte GetStandaloneDecoration(Vector2Int position);
		byte GetStandaloneDecoration(int index);
		void SetStandaloneDecoration(Vector2Int position, byte value);
		
		byte GetVariation(Vector2Int position);
		byte GetVariation(int index);
		void SetVariation(Vector2Int position, byte value);
		/// <summary>
		/// Takes an int amount, while the variation layer itself is stored and read as a byte.
		/// </summary>
		void AddToVariation(Vector2Int position, int value);
		
		byte GetRoad(Vector2Int position);
		byte GetRoad(int index);
		void SetRoad(Vector2Int position, byte value);
		
		byte GetBridge(Vector2Int position);
		byte GetBridge(int index);
		void SetBridge(Vector2Int position, byte value);
		
		int2 GetSeedOffset();
	}
}
