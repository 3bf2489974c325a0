/*
 * Declares battle-surrounding entries, each keyed by a string identifier and typed as Adventure or
 * Battle. An entry builds BattleSurroundings either from a map tile plus attacking and defending
 * faction indices, or from a seed. The manifest clears and adds mod entries. The lookup lists
 * identifiers and fetches surroundings either by identifier and tile or by type and seed.
 */
namespace SongsOfConquest.Common.Map
{
	using System;
	using SongsOfConquest.Common.Battle;
	using UnityEngine;

	public enum BattleSurroundingsType
	{
		Adventure,
		Battle
	}

	/// <summary>
	/// A serializable struct whose only field is the identifier string, the same key entries
	/// expose.
	/// </summary>
	[Serializable]
	public struct BattleSurroundingReference
	{
		public string identifier;
	}

	public interface IBattleSurroundingEntry
	{
		string identifier { get; }
		BattleSurroundingsType type { get; }
		BattleSurroundings Create(MapFormat mapFormat, Vector2Int point, int attackingFactionIndex, int defendingFactionIndex);
		BattleSurroundings Create(uint seed, int attackingFactionIndex, int defendingFactionIndex);
	}

	public interface IBattleSurroundingManifest
	{
		void ClearMods();
		void AddMod(IBattleSurroundingEntry entry);
	}

	public interface IBattleSurroundingLookup
	{
		string[] GetAllIdentifiers();
		/// <summary>
		/// Follows the Try pattern: the bool result tells whether surroundings were found, and the
		/// out value holds them.
		/// </summary>
		bool TryGet(string identifier, MapFormat mapFormat, Vector2Int position, int attackingFactionIndex, int defendingFactionIndex, out BattleSurroundings surroundings);
		BattleSurroundings Get(BattleSurroundingsType type, uint seed, int attackingFactionIndex, int defendingFactionIndex);
	}
}
