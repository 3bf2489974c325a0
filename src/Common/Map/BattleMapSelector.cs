/*
 * Chooses a battle level type for a fight at a map tile by classifying every tile within a radius
 * and weighing their shares. CalculateLevelType runs each point through GetLevelType and turns the
 * results into fractions with CountPercent. It then checks those fractions against per-type
 * thresholds. When no threshold passes, it picks a non-plains type with a generator seeded by
 * GetRandomSeed, so the same location always gives the same answer.
 */
using System.Linq;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	public static class BattleMapSelector
	{
		private const byte DECO_TREE_ARID = 1;
		private const byte DECO_TREE_TEMPERATE = 2;
		private const byte DECO_MOUNTAINS = 3;
		private const byte DECO_WALLS = 6;
		private const int _seedScramblerConstant = 289374;

		/// <summary>
		/// An empty circle returns LevelType.Battle with a log note. Elevation is read once at the
		/// centre, so every point is compared against the same reference.
		/// </summary>
		public static LevelType CalculateLevelType(ICommonLevelFacade levelFacade, Vector2Int battleLocation, out string log, float radius = 2f)
		{
			var points = levelFacade.PointsInCircle(battleLocation, radius);
			if (points.Length == 0)
			{
				log = "No points found";
				return LevelType.Battle;
			}
			
			var types = new LevelType[points.Length];
			var elevation = levelFacade.GetElevation(battleLocation);

			for (var i = 0; i < points.Length; i++)
			{
				var point = points[i].ToVector2Int();
				types[i] = GetLevelType(levelFacade, point, elevation);
			}

			// Fractions are sorted ascending, so thresholds are tried from the rarest type upward
			// and the first one that qualifies wins. For example, Water at 20% and Hills at 30%
			// returns Water.
			var food = types.Distinct().Select(type => CountPercent(types, type)).OrderBy(x => x.Item2).ToArray();
			log = string.Join(", ", food.Select(x => $"{x.type}:{math.round(x.result*100)}%"));
			
			foreach (var val in food)
			{
				if (val.type == LevelType.Battle_Walls && val.result > 0.05f)
				{
					return val.type;
				}

				if (val.type == LevelType.Battle_Water && val.result > 0.15f)
				{
					return val.type;
				}
					
				if (val.type == LevelType.Battle_Hills && val.result > 0.25f)
				{
					return val.type;
				}

				if (val.type == LevelType.Battle_Woods && val.result > 0.33f)
				{
					return val.type;
				}

				if (val.type == LevelType.Battle_Plains && val.result > 0.85f)
				{
					return val.type;
				}
			}
			
			// This is reached only when no threshold passes. That means plains are at most 85%, so
			// other types remain after filtering. Picking an element of the filtered array weights
			// each type by its tile count.
			types = types.Where(x => x != LevelType.Battle_Plains).ToArray();
			var random = new Unity.Mathematics.Random((uint)GetRandomSeed(battleLocation.x, battleLocation.y));
			return types[random.NextInt(0, types.Length)];
		}

		private static (LevelType type, float result) CountPercent(LevelType[] list, LevelType typeToSearchFor)
		{
			var count = list.Count(x => x == typeToSearchFor);
			return (typeToSearchFor, count / (float)list.Length);
		}

		/// <summary>
		/// Precedence is walls, water, hills, woods, then plains. Hills also covers an elevation
		/// gap of 2 or more from the centre, such as centre 3 against point 1.
		/// </summary>
		private static LevelType GetLevelType(ICommonLevelFacade levelFacade, Vector2Int location, byte compareElevation)
		{
			var dec = levelFacade.GetDecoration(location);
			if (dec == DECO_WALLS)
			{
				return LevelType.Battle_Walls;
			}
			
			if (levelFacade.GetWater(location) > 0)
			{
				return LevelType.Battle_Water;
			}
			
			var hasMoutain = dec == DECO_MOUNTAINS;
			var hugeElevationDif = math.abs(levelFacade.GetElevation(location) - compareElevation) >= 2;
			if (hasMoutain || hugeElevationDif)
			{
				return LevelType.Battle_Hills;
			}
			
			if (dec == DECO_TREE_ARID || dec == DECO_TREE_TEMPERATE)
			{
				return LevelType.Battle_Woods;
			}

			return LevelType.Battle_Plains;
		}

		/// <summary>
		/// Mixes the coordinates with multiplies, shifts and xors; int overflow wraps, and equal
		/// coordinates always give equal seeds.
		/// </summary>
		private static int GetRandomSeed(int x, int y)
		{
			var a = _seedScramblerConstant + x * 374761393 + y * 668265263;
			var b = (a ^ (a >> 13)) * 1274126177;
			return b ^ (b >> 16);
		}
	}
}
