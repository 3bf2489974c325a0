/*
 * Editor asset for one battle surrounding. It is built either from a map point or from a seed,
 * then partly replaced by the asset's stored BattleSurroundings. Both kinds of Create run
 * TryOverride, whose copies decide which parts come from the asset.
 */
using System;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	[CreateAssetMenu(fileName = "BattleSurroundingEntry", menuName = "Commanders/Battle Surrounding/Entry")]
	public class BattleSurroundingEntry : ScriptableObject, IBattleSurroundingEntry
	{
		[SerializeField] private BattleSurroundingsType _type;
		[SerializeField] private bool _overridePosition;
		[SerializeField] private bool _overrideThemes;
		[SerializeField] private bool _overrideTypes;
		[SerializeField] private bool _overrideCenter;
		[SerializeField] private bool _overrideWest;
		[SerializeField] private bool _overrideNorth;
		[SerializeField] private bool _overrideEast;
		[SerializeField] private BattleSurroundings _surroundings;

		/// <summary>
		/// The asset's name is the identifier the manifest looks entries up by.
		/// </summary>
		public string identifier => name;

		public BattleSurroundingsType type => _type;

		public BattleSurroundings Create(MapFormat mapFormat, Vector2Int point, int attackingFactionIndex,
			int defendingFactionIndex)
		{
			var result = new BattleSurroundings(mapFormat, point, attackingFactionIndex, defendingFactionIndex);
			TryOverride(result);
			return result;
		}

		/// <summary>
		/// Position is random in 0..63 on each axis. The themes set after TryOverride replace
		/// whatever it copied: west goes to the attacker, east to the defender, and north and
		/// center to either side at random.
		/// </summary>
		public BattleSurroundings Create(uint seed, int attackingFactionIndex, int defendingFactionIndex)
		{
			var random = new Unity.Mathematics.Random(seed);
			var result = new BattleSurroundings(new Vector2Int(random.NextInt(64), random.NextInt(64)), attackingFactionIndex, defendingFactionIndex);
			TryOverride(result);
			result.north.theme = random.NextBool() ? (byte)attackingFactionIndex : (byte)defendingFactionIndex;
			result.center.theme = random.NextBool() ? (byte)attackingFactionIndex : (byte)defendingFactionIndex;
			result.west.theme = (byte)attackingFactionIndex;
			result.east.theme = (byte)defendingFactionIndex;

			return result;
		}

		/// <summary>
		/// Per-side flags copy whole sides first. The theme and type blocks then run when their
		/// flags are false, so with _overrideThemes unset every side takes the asset's themes, even
		/// a side whose own flag was off.
		/// </summary>
		private void TryOverride(BattleSurroundings result)
		{
			if (_overridePosition)
			{
				result.position = _surroundings.position;
			}
			
			if (_overrideCenter)
			{
				result.center = _surroundings.center;
			}
			
			if (_overrideWest)
			{
				result.west = _surroundings.west;
			}
			
			if (_overrideNorth)
			{
				result.north = _surroundings.north;
			}
			
			if (_overrideEast)
			{
				result.east = _surroundings.east;
			}
			if(!_overrideThemes)
			{
				result.center.theme = _surroundings.center.theme;
				result.west.theme = _surroundings.west.theme;
				result.north.theme = _surroundings.north.theme;
				result.east.theme = _surroundings.east.theme;
			}

			if (!_overrideTypes)
			{
				result.center.type = _surroundings.center.type;
				result.west.type = _surroundings.west.type;
				result.north.type = _surroundings.north.type;
				result.east.type = _surroundings.east.type;
			}
		}

		/// <summary>
		/// Returns the stored surroundings with no override or randomisation.
		/// </summary>
		public BattleSurroundings Create()
		{
			return _surroundings;
		}
	}
}
