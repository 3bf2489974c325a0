/*
 * Registry of battle surroundings made of the asset's default entries plus entries added at
 * runtime. Entries can be searched by identifier or by type.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	[CreateAssetMenu(fileName = "BattleSurroundingManifest", menuName = "Commanders/Battle Surrounding/Manifest")]
	public class BattleSurroundingManifest : ScriptableObject, IBattleSurroundingManifest, IBattleSurroundingLookup
	{
		[SerializeField] private BattleSurroundingEntry[] _defaultSurroundings;
		
		private List<IBattleSurroundingEntry> _allSurroundings;
		
		/// <summary>
		/// Rebuilds from the defaults whenever the list is null or empty. So ClearMods followed by
		/// any call restores the default entries.
		/// </summary>
		private List<IBattleSurroundingEntry> GetAll()
		{
			if (_allSurroundings == null || _allSurroundings.Count == 0)
			{
				_allSurroundings = new List<IBattleSurroundingEntry>(_defaultSurroundings);
			}

			return _allSurroundings;
		}
		
		public void ClearMods()
		{
			GetAll().Clear();
		}

		public void AddMod(IBattleSurroundingEntry entry)
		{
			GetAll().Add(entry);
		}
		
		public string[] GetAllIdentifiers()
		{
			return GetAll().Select(x => x.identifier).ToArray();
		}

		/// <summary>
		/// The first match by identifier wins, and defaults sit before added entries. On a miss, a
		/// plain map-based surroundings is still produced and false is returned.
		/// </summary>
		public bool TryGet(string identifier, MapFormat mapFormat, Vector2Int position, int attackingFactionIndex,
			int defendingFactionIndex, out BattleSurroundings surroundings)
		{
			var found = GetAll().FirstOrDefault(x => x.identifier == identifier);
			if (found != null)
			{
				surroundings = found.Create(mapFormat, position, attackingFactionIndex, defendingFactionIndex);
				return true;
			}

			surroundings = new BattleSurroundings(mapFormat, position, attackingFactionIndex, defendingFactionIndex);
			return false;
		}

		/// <summary>
		/// Throws when no entry of the type is found.
		/// </summary>
		public BattleSurroundings Get(BattleSurroundingsType type, uint seed, int attackingFactionIndex,
			int defendingFactionIndex)
		{
			var found = GetAll().Where(x => x.type == type).Random(seed);
			if (found != null)
			{
				return found.Create(seed, attackingFactionIndex, defendingFactionIndex);
			}

			throw new System.Exception($"Could not find a battle surrounding with type {type}");
		}
	}
}
