/*
 * Renders one troop's tooltip: a hex icon and pluralized name, then stat rows comparing base
 * values with current ones, essence types, statuses, bacterias and abilities, modifier traces,
 * cost and a disband hint. The caller fills the public fields before Draw; TroopStats supplies the
 * current stats and TroopDetails the description and base max size. Optional rows such as troop
 * size, offense, range and spell resistance appear only when their values are positive.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement;


using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;

using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public class AdventureTroopDetails : IDetails
	{
		/// <summary>
		/// Passed to DetailUtilities.DrawModifierTraces together with ModifierTraces.
		/// </summary>
		public int Id;
		public TroopDetails TroopDetails;
		public ITroopStats TroopStats;
		public List<string> ModifierTraces;
		public IList<BacteriaReference> Bacterias;
		public BacteriaCasterInformation CasterInformation;
		public IBacteriaLookup BacteriaLookup;
		public bool ShowDisbandInstruction;
		public bool CanDisband;
		public Cost Cost;
		public bool UseSidePanels;
		public Color TeamColor = Color.white;
		public ITroopAbilityDefinition AbilityDefinition;
		public DetailsFrame Frame => DetailsFrame.Tilted;

		/// <summary>
		/// Never filled in this class, so the combined bacteria section always receives an empty
		/// restriction list from here.
		/// </summary>
		private List<BattleTroopRestriction> _mockRestrictions = new();

		public bool IsSecondary { get; set; }

		/// <summary>
		/// The flag is forwarded to DrawBacteriasAndRestrictionsAndAbilities during Draw.
		/// </summary>
		public void SetUseSidePanels(bool useSidePanels)
		{
			UseSidePanels = useSidePanels;
		}

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			drawer.AddFrameTopHex(TroopDetails.Description.Icon);
			drawer.AddHeaderDivider(loc.GetPluralTextGeneric(TroopDetails.Description.NameKey, TroopDetails.Description.Amount), string.Empty, TeamColor);

			if (TroopStats.Size > 0)
			{
				drawer.AddTextWithBackground("Common/Troop size".Localize(loc), TroopStats.Size.ToString());
			}

			int baseMaxSize = TroopDetails.Stats.MaxTroopSize.GetValue();
			// A value of -1 means no bacteria-altered size, so the current MaxTroopSize is used;
			// example: base 10, altered -1, current 12 compares 10 with 12.
			int bacteriaAlteredMaxSize = TroopDetails.BacteriaAlteredMaxTroopSize == -1 ? TroopStats.MaxTroopSize.GetValue() : TroopDetails.BacteriaAlteredMaxTroopSize;
			drawer.AddTextWithBackground("Units/Tooltip/MaxTroopSize".Localize(loc), TooltipDescription.FormatStatisticCompareValues(baseMaxSize, bacteriaAlteredMaxSize));

			string damageValue = TooltipDescription.FormatStatisticCompareValues(TroopStats.Damage.OriginalValue, TroopStats.DamageWithBlessedStatus);
			int damageMultiplier = TroopStats.DamageMultiplier.GetValue();
			// A nonzero percentage goes on a new line under damage; example: -15 becomes "-15%" in
			// the negative colour, and 20 becomes "+20%" in the positive colour.
			if (damageMultiplier != 0)
			{
				bool isPositive = damageMultiplier > 0;
				damageMultiplier = Mathf.Abs(damageMultiplier);
				var multiplierText = isPositive ? $"+{damageMultiplier}%".ColorPositive() : $"-{damageMultiplier}%".ColorNegative();
				damageValue = damageValue + "\n" + multiplierText;
			}

			drawer.AddTextWithBackground("Units/Tooltip/Damage".Localize(loc), damageValue);
			drawer.AddTextWithBackground("Units/Tooltip/Health".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.MaxHealth.OriginalValue, TroopStats.MaxHealth.GetValue()));

			if (TroopStats.MeleeAttack.Offense.GetValue() > 0)
			{
				drawer.AddTextWithBackground("Units/Tooltip/MeleeOffense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.MeleeAttack.Offense.OriginalValue, TroopStats.MeleeAttack.Offense.GetValue()));
			}

			if (TroopStats.RangedAttack.Offense.GetValue() > 0)
			{
				drawer.AddTextWithBackground("Units/Tooltip/RangedOffense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.RangedAttack.Offense.OriginalValue, TroopStats.RangedAttack.Offense.GetValue()));
			}

			drawer.AddTextWithBackground("Units/Tooltip/Defense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.Defense.OriginalValue, TroopStats.Defense.GetValue()));
			drawer.AddTextWithBackground("Units/Tooltip/Movement".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.Movement.OriginalValue, TroopStats.Movement.GetValue()));
			drawer.AddTextWithBackground("Units/Tooltip/Initiative".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.Initiative.OriginalValue, TroopStats.Initiative.GetValue()));

			// Range rows exist only for troops with a ranged maximum above zero; a minimum above 1
			// compares whole ranges, otherwise only maxima, so min 1 max 6 shows just 6.
			if (TroopStats.RangedAttack.Range.OriginalValue.max > 0)
			{
				if (TroopStats.RangedAttack.Range.OriginalValue.min > 1)
				{
					drawer.AddTextWithBackground("Units/Tooltip/Range".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.RangedAttack.Range.OriginalValue, TroopStats.RangedAttack.Range.GetValue()));
				}
				else
				{
					drawer.AddTextWithBackground("Units/Tooltip/Range".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.RangedAttack.Range.OriginalValue.max, TroopStats.RangedAttack.Range.GetValue().max));
				}

				drawer.AddTextWithBackground("Units/Tooltip/DeadlyRange".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopStats.RangedAttack.DeadlyRange.OriginalValue, TroopStats.RangedAttack.DeadlyRange.GetValue()));
			}

			// The row uses the stat's ToString rather than GetValue, and this block ends with a
			// divider.
			if (TroopStats.SpellDamageResistancePercent.GetValue() > 0)
			{
				drawer.AddTextWithBackground("Units/Tooltip/SpellDamageResistance".Localize(loc), TroopStats.SpellDamageResistancePercent.ToString());
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.ExtraSmallSpace);
				drawer.AddImageDivider();
			}

			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.ExtraSmallSpace);

			TroopDetails.DrawEssenceTypes(drawer, loc, TroopStats);

			if (TroopStats.Statuses.Count > 0)
			{
				drawer.AddImageDivider();
				drawer.AddTextWithHeader("Units/Tooltip/Status".Localize(loc), TooltipDescription.FormatArrayValues(TroopStats.Statuses.Select(x => $"Common/BacteriaOwnerStatus/{x}".Localize(loc)).ToArray()));
			}

			bool addTooltipDescription = false;

			TroopDetailsExtensions.DrawBacteriasAndRestrictionsAndAbilities(drawer, loc, Bacterias, _mockRestrictions, BacteriaLookup, CasterInformation, AbilityDefinition, addTooltipDescription, UseSidePanels);

			DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);

			if (Cost != null)
			{
				drawer.AddTextLeftRight(loc.GetText("Adventure/BuildMenu/Cost"), string.Empty);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
				// Each cost entry gets a resource icon chosen by casting its type to int, its
				// amount, and alternating row shading.
				for (int i = 0; i < Cost.SortedCostEntries.ToList().Count; i++)
				{
					Cost.CostEntry entry = Cost.SortedCostEntries.ToList()[i];
					drawer.AddEntry(drawer.GetResourceIcon((int)entry.Type), entry.Amount.ToString(), string.Empty, i % 2 != 0);
				}
			}

			// The disband hint appears only when the mode is not gamepad or the input manager is
			// null.
			bool isGamepad = InputManagerStaticAccessUnsafe.Current != null && InputManagerStaticAccessUnsafe.Current.CurrentInputMode == InputMode.Gamepad;
			if (ShowDisbandInstruction && !isGamepad)
			{
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);

				if (CanDisband)
				{
					drawer.AddLabelWithImage(loc.GetText("Adventure/TroopHUD/DisbandInstruction"), InputType.RightMouseClick);
				}
				else
				{
					drawer.AddLabelWithImage(loc.GetText("Adventure/TroopHUD/DisbandNotAllowed"), InputType.NoInput);
				}
			}
		}
	}
}
