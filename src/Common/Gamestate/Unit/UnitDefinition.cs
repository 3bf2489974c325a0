/*
 * Describes one troop type as a Unity asset: localization key, visual and audio paths, cost,
 * stats, bacterias, ability and usage, exposed read-only through IUnitDefinition. Stat properties
 * report the stats' OriginalValue, meaning the authored base numbers. The faction-related fields
 * are not serialized; FactionDefinition's unit lookups fill them in, and the localization keys
 * join _factionKey with _languageKey. The extension class turns these properties into tooltip
 * text, adding melee, ranged, tag and bacteria lines only when they apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Fennelia.Utilities;

using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;

using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Gamestate.Unit
{
	[CreateAssetMenu(fileName = "UnitDefinition", menuName = "Commanders/Unit Definition")]
	[ExecuteInEditMode]
	public class UnitDefinition : ManifestableObject, IUnitDefinition, ITooltipProvider
	{
		[FormerlySerializedAs("_nameKey"),SerializeField]
		public string _languageKey;
		[SerializeField]
		public string _visualsPath;
		[SerializeField]
		public string _audioPath;
	
		[SerializeField]
		private Cost _purchaseCost;
		
		/// <summary>
		/// Gold amount kept from the field formerly saved as "_cost"; it is read only when
		/// _purchaseCost has no entries.
		/// </summary>
		[FormerlySerializedAs("_cost"), SerializeField]
		private int _obsoleteGoldCost;
		/// <summary>
		/// Neither public nor marked SerializeField, so Unity does not save it; it caches the cost
		/// built from _obsoleteGoldCost.
		/// </summary>
		private Cost _obsoleteCost;
		
		[SerializeField]
		private TroopStats _stats;
		[Space, SerializeField]
		private List<BacteriaReference> _bacterias;
		[SerializeField]
		private TroopAbilityType _troopAbility = TroopAbilityType.None;
		[SerializeField]
		private UnitUsage _usage;
		[SerializeField]
		public ContentProfileType _contentProfile = ContentProfileType.ForAll;
		[SerializeField]
		private bool _isExcludedFromRandomPool;

		/// <summary>
		/// These three runtime fields start at their defaults and are set by the faction's lookup
		/// methods.
		/// </summary>
		[NonSerialized, HideInInspector]
		public int _factionIndex;

		[NonSerialized, HideInInspector]
		public string _factionKey;

		[NonSerialized, HideInInspector]
		public int _unitIndex;

		


		/// <summary>
		/// Overwrites this asset's name key, cost, ability, stats and bacteria list in place;
		/// paths, usage, content profile and the random-pool flag are left unchanged.
		/// </summary>
		public void RedactUnitForBuild()
		{
			_languageKey = "NiceTry";
			_purchaseCost = new Cost();
			_purchaseCost.Append(ResourceType.Glimmerweave, 999);
			_troopAbility = TroopAbilityType.None;
			_stats = new TroopStats();
			_stats.Damage.Overwrite(new MinMax(999, 0));
			if (_bacterias != null)
				_bacterias.Clear();
		}

		public ContentProfileType ContentProfile => _contentProfile;
		public UnitUsage Usage => _usage;
		
		// Keys
		public string BaseKey => $"{_factionKey}/{_languageKey}";
		/// <summary>
		/// With _factionKey "North" and _languageKey "Archer" this gives "North/Archer/Name";
		/// before any lookup sets _factionKey, the null key interpolates as empty and yields
		/// "/Archer/Name".
		/// </summary>
		public string NameKey => $"{_factionKey}/{_languageKey}/Name";
		public string NameKeyNoPath => $"{_languageKey}";
		public string DescriptionKey => $"{_factionKey}/{_languageKey}/Description";
		
		// Paths
		public string VisualsPath => _visualsPath;
		public string AudioPath => _audioPath;
		// Basic
		public int Tier => _stats.Tier;

		public int Movement => _stats.Movement.OriginalValue;
		public int Initiative => _stats.Initiative.OriginalValue;
		public int Defense => _stats.Defense.OriginalValue;
		public int Health => _stats.MaxHealth.OriginalValue;
		// Melee
		public int MeleeOffense => _stats.MeleeAttack.Offense.OriginalValue;
		public MinMax MeleeRange => _stats.MeleeAttack.Range.OriginalValue;
		// Ranged
		public int RangedOffense => _stats.RangedAttack.Offense.OriginalValue;
		public MinMax RangedRange => _stats.RangedAttack.Range.OriginalValue;
		
		public MinMax Damage => _stats.Damage.OriginalValue;
		/// <summary>
		/// Copies into a new array on every call, so callers cannot change the stored list through
		/// it.
		/// </summary>
		public BacteriaReference[] Bacterias => _bacterias.ToArray();
		public int FactionIndex => _factionIndex;
		public int UnitIndex => _unitIndex;
		public ITroopStats Stats => _stats;

		public TooltipDescription GetTooltip(ILocalizationHandler lh) => this.AssembleTooltip(lh);
		public TroopAbilityType TroopAbility => _troopAbility;
		/// <summary>
		/// A null _purchaseCost or null entry list makes the comparison false, as does an empty
		/// list. Example: no purchase entries and _obsoleteGoldCost 50 give a cost with one Gold
		/// entry of 50. That cost is built once and cached, so later changes to _obsoleteGoldCost
		/// are not picked up.
		/// </summary>
		public Cost Cost
		{
			get
			{
				if (_purchaseCost?.CostEntries?.Count > 0)
				{
					return _purchaseCost;
				}

				return _obsoleteCost ?? (_obsoleteCost = CreateObsoleteCost());
			}
		}

		private Cost CreateObsoleteCost()
		{
			var cost = new Cost();
			cost.Append(ResourceType.Gold, _obsoleteGoldCost);
			return cost;
		}
		/// <summary>
		/// True only when the stats' statuses include Human.
		/// </summary>
		public bool CanTurnIntoZombie => _stats.Statuses.Contains(BacteriaOwnerStatus.Human);	
		public bool IsExcludedFromRandomTroopPool => _isExcludedFromRandomPool;
	}

	static class UnitDefinitionExtensions
	{
		/// <summary>
		/// Both tests only look for a positive offense, so a unit can count as melee and ranged at
		/// once, or as neither.
		/// </summary>
		public static bool IsMelee(this IUnitDefinition definition) => definition.MeleeOffense > 0;
		public static bool IsRanged(this IUnitDefinition definition) => definition.RangedOffense > 0;
		
		/// <summary>
		/// Body order is description, blank line, health, initiative, movement, damage, then melee
		/// and ranged offense if present, defense, and finally tag and bacteria lists if non-empty.
		/// </summary>
		public static TooltipDescription AssembleTooltip(this IUnitDefinition definition, ILocalizationHandler lh)
		{
			var header = definition.NameKey.Localize(lh);
			var sb = new StringBuilder();
			sb.AppendLine(definition.DescriptionKey.Localize(lh));
			sb.AppendLine();

			sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/Health".Localize(lh), definition.Health));
			sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/Initiative".Localize(lh), definition.Initiative));
			sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/Movement".Localize(lh), definition.Movement));
			// Damage is shown as a range, so MinMax(2, 4) becomes "2 - 4".
			sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/Damage".Localize(lh), definition.Damage.min + " - " + definition.Damage.max));
			if (definition.IsMelee())
			{
				sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/MeleeOffense".Localize(lh), definition.MeleeOffense));
			}
			if (definition.IsRanged())
			{
				sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/RangedOffense".Localize(lh), definition.RangedOffense));
			}
			sb.AppendLine(TooltipDescription.FormatStatistic("Units/Tooltip/Defense".Localize(lh), definition.Defense));
			
			var essences = definition.Stats.Essences.GetAllEssences();
			if (essences.Count > 0)
			{
				sb.AppendLine(
					TooltipDescription.FormatArray(
						"Units/Tooltip/Tags".Localize(lh),
						essences.Select(x => $"Units/Types/{x.essenceType}".Localize(lh)).ToArray()));
			}

			if (definition.Bacterias.Length > 0)
			{
				sb.AppendLine(
					TooltipDescription.FormatArray(
						"Units/Tooltip/Bacterias".Localize(lh),
						definition.Bacterias.Select(x => BacteriaReferenceUtility.GetLocalizationNameKey(x).Localize(lh)).ToArray()));
			}
			
			// TrimEnd drops the line break left by the last AppendLine. The faction index passed
			// along is whatever the most recent faction lookup stamped on this definition.
			return new TooltipDescription(header, $"{sb}".TrimEnd('\n', '\r'), definition.FactionIndex);
		}
	}
}
