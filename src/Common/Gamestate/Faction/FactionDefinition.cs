/*
 * Holds one faction's authored data as a Unity asset: its language key, visuals path, content
 * profile, its commanders, and a list of unit entries, each with vanilla, upgraded and
 * super-upgraded tiers. SetupFactionSettings replaces all of this at once and then regenerates the
 * GUID-to-id enum data for commanders and units. The unit lookups write this faction's runtime
 * index, language key and the entry's list position onto the shared UnitDefinition asset they
 * return. UnitDefinition builds its localization keys and tooltip faction index from those fields,
 * so they depend on which lookup ran last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using Object = System.Object;

namespace SongsOfConquest.Common.Gamestate.Faction
{
	[CreateAssetMenu(fileName = "FactionDefinition", menuName = "Commanders/Faction Definition")]
	public class FactionDefinition : ManifestableObject, IFactionDefinition, ITooltipProvider
	{
		[SerializeField]
		private ContentProfileType _contentProfile = ContentProfileType.ForAll;
		/// <summary>
		/// Used both for this faction's localization keys and as the prefix of the generated enum
		/// names; FormerlySerializedAs keeps data saved under the older field name.
		/// </summary>
		[Header("Beta")]
		[FormerlySerializedAs("_nameKey"), SerializeField]
		private string _languageKey;
		[SerializeField]
		private string _visualPath;
		[SerializeField]
		private bool _fullyPlayable = true;
		[Header("Commanders & Troops")]
		[SerializeField]
		private string _commanderEnumName = "INVALID";
		[SerializeField]
		private string _unitEnumName = "INVALID";
		/// <summary>
		/// Both hidden id lists are passed to the enum generators and are emptied by
		/// SetupFactionSettings before regeneration.
		/// </summary>
		[SerializeField, HideInInspector]
		private List<GUID2Id> _commanderGuid2Ids = new List<GUID2Id>();
		[SerializeField, HideInInspector]
		private List<GUID2Id> _unitGuid2Ids = new List<GUID2Id>();

		[SerializeField]
		private List<LocalCommanderDefinition> _commanders;
		[SerializeField]
		private List<UnitDefinitionEntry> _units;
		[SerializeField]
		private TroopReference _ballistaReference;

		/// <summary>
		/// Not serialized, so it reads 0 after loading until something assigns it; every unit
		/// lookup copies it onto the returned definition.
		/// </summary>
		[NonSerialized]
		public int _factionIndex;

		/// <summary>
		/// The enum names come from the language key: a key of "North" gives "NorthCommanderTypes"
		/// and "NorthUnitTypes".
		/// </summary>
		public void SetupFactionSettings(
			string languageKey,
			string visualDefinitionPath,
			ContentProfileType contentProfileType,
			List<UnitDefinitionEntry> units,
			List<LocalCommanderDefinition> commanders,
			bool fullyPlayable
			)
		{
			_languageKey = languageKey;
			_visualPath = visualDefinitionPath;
			_commanderEnumName = languageKey + "CommanderTypes";
			_unitEnumName = languageKey + "UnitTypes";
			_fullyPlayable = fullyPlayable;
			_contentProfile = contentProfileType;
			
			
			// The id lists are emptied before the new content goes in, so nothing from the
			// previous contents stays in them.
			_unitGuid2Ids.Clear();
			_commanderGuid2Ids.Clear();
			// AddRange copies the elements, so later edits to the caller's lists do not change
			// this asset.
			_units.Clear();
			_units.AddRange(units);
			_commanders.Clear();
			_commanders.AddRange(commanders);
			// Enum generation reads _commanders and _units, so it must run after both lists are
			// refilled.
			UpdateAllCommanderIds();
			UpdateAllUnitIds();
		}

		public int UnitCount => _units.Count;
		
		public TroopReference BallistaReference => _ballistaReference;

		public bool FullyPlayable => _fullyPlayable;

		/// <summary>
		/// An index outside the list returns null with isFallback false. Upgraded and SuperUpgraded
		/// are used only when requested and present; in every other case Vanilla is returned.
		/// isFallback is true whenever a tier other than NotUpgraded was asked for but Vanilla came
		/// back. Example: asking for SuperUpgraded on an entry whose SuperUpgraded is null returns
		/// Vanilla with isFallback true, even if Upgraded is set.
		/// </summary>
		public UnitDefinition GetUnitByIndex(int index, TroopUpgradeType upgradeType, out bool isFallback)
		{
			isFallback = false;
			if (_units.Count == 0 || index < 0 || index >= _units.Count)
			{
				Debug.Log($"Could not find unit {index} for faction {_languageKey}. {_units.Count}");
				return null;
			}
			
			var unitDefEntry = _units[index];
			UnitDefinition returnUnitDef = null;
			{
				// new system.
				if (upgradeType == TroopUpgradeType.Upgraded && unitDefEntry.Upgraded != null)
				{
					returnUnitDef = unitDefEntry.Upgraded;
				}

				if (upgradeType == TroopUpgradeType.SuperUpgraded && unitDefEntry.SuperUpgraded != null)
				{
					returnUnitDef = unitDefEntry.SuperUpgraded;
				}

				if (returnUnitDef == null)
				{
					if (upgradeType != TroopUpgradeType.NotUpgraded)
					{
						isFallback = true;
					}

					returnUnitDef = unitDefEntry.Vanilla;
				}
			}

			// These writes change the shared asset itself, so the values from the most recent
			// lookup are what every holder of this definition sees.
			returnUnitDef._factionIndex = _factionIndex;
			returnUnitDef._factionKey = _languageKey;
			returnUnitDef._unitIndex = index;
			return returnUnitDef;
		}

		/// <summary>
		/// Scans entries in list order, checking Vanilla and then Upgraded, and returns the first
		/// match; SuperUpgraded ids are never matched.
		/// </summary>
		public IUnitDefinition GetUnitById(ushort id)
		{
		    UnitDefinition unitDefinition = null;
		    var index = 0;
		    for (int i = 0; i < _units.Count; i++)
		    {
				index = i;
			    var entry = _units[i];
			    if (entry.Vanilla.Id == id)
			    {
					unitDefinition = entry.Vanilla;
					break;
				}
			    // Entries without an Upgraded tier are skipped here.
			    if (entry.Upgraded != null && entry.Upgraded.Id == id)
			    {
				    unitDefinition = entry.Upgraded;
				    break;
			    }
		    }

		    if (unitDefinition == null)
		    {
			    Debug.LogWarning($"Could not find unit with id:{id}");
			    return null;
		    }
		    
		    // _unitIndex is the entry's position, so the vanilla and upgraded tiers of one entry
		    // get the same index.
		    unitDefinition._factionIndex = this._factionIndex;
		    unitDefinition._factionKey = _languageKey;
		    unitDefinition._unitIndex = index;
		    
		    return unitDefinition;
		}

		/// <summary>
		/// Unlike GetUnitByIndex, this neither checks bounds nor stamps faction data, and because
		/// the entry is a struct the caller receives a copy.
		/// </summary>
		public UnitDefinitionEntry GetUnit(int index) => _units[index];

		public ContentProfileType ContentProfile => _contentProfile;
		/// <summary>
		/// With a language key of "North" this yields "Factions/North/Name".
		/// </summary>
		public string NameKey => $"Factions/{_languageKey}/Name";
		public string DescriptionKey => $"Factions/{_languageKey}/Description";
		public string LanguageKey => _languageKey;
		public string VisualsPath => _visualPath;

		public int FactionIndex => _factionIndex;

		public TooltipDescription GetTooltip(ILocalizationHandler lh)
		{
			var header = NameKey.Localize(lh);
			var desc = DescriptionKey.Localize(lh);
			return new TooltipDescription(header, desc);
		}
		
		private void RebuildEnum()
		{
			UpdateAllCommanderIds();
			UpdateAllUnitIds();
		}

		private void UpdateAllCommanderIds() => AbstractManifestUtilities<LocalCommanderDefinition>.GenerateEnumForList(ref _commanders, _commanderGuid2Ids, _commanderEnumName, this, StripNameForEnum);
		
		/// <summary>
		/// Flattens each entry into its Vanilla and Upgraded definitions, so 3 entries give a
		/// 6-element list; SuperUpgraded tiers are left out and a missing Upgraded adds a null
		/// element.
		/// </summary>
		private void UpdateAllUnitIds()
		{
			var unitDefs = _units.SelectMany(x => new[] { x.Vanilla, x.Upgraded }).ToList();
			
			AbstractManifestUtilities<UnitDefinition>.GenerateEnumForList(ref unitDefs, _unitGuid2Ids, _unitEnumName, this, StripNameForEnum);
		}
		
		/// <summary>
		/// Removes every "Definition" in the name and trims it, so "ArcherDefinition " becomes
		/// "Archer".
		/// </summary>
		private string StripNameForEnum(string name) => name.Replace("Definition", string.Empty).Trim();
		
		/// <summary>
		/// As a struct, a copy taken from the list can have its fields reassigned without affecting
		/// the stored entry.
		/// </summary>
		[Serializable]
		public struct UnitDefinitionEntry
		{
			public UnitDefinition Vanilla;
			public UnitDefinition Upgraded;
			public UnitDefinition SuperUpgraded;
		}

		/// <summary>
		/// Initialized at declaration so that a freshly created asset already has a scheme; it is
		/// exposed only through the interface.
		/// </summary>
		[SerializeField]
		private SongsOfConquest.Common.Ai.Adventure.AiScheme _aiScheme = new SongsOfConquest.Common.Ai.Adventure.AiScheme();

		/// <summary>
		/// The plans the AI picks from when it plays this faction.
		/// </summary>
		public SongsOfConquest.Common.Ai.Adventure.IAiScheme AiScheme => _aiScheme;
	}
}
