/*
 * Collects a town's displayable state in public fields and renders it as a tooltip through an
 * IDetailsDrawer, turning keys into text with an ILocalizationHandler. Draw reads the input mode
 * and the expanded-tooltip flag once, then emits sections in a fixed order: header, coop note,
 * upgrade level, stored commander, siege status, occupy bonuses, defenders, building lists, build
 * sites, troops, pillaged buildings, traces and bacterias, and input hints. The view mode, the
 * claim state of the Town entity and whether details are shown decide which sections appear. The
 * static helpers take everything as arguments and read no instance fields.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

using SongsOfConquest.Client.InputManagement;


using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public class AdventureTownDetails : IDetails
	{
		public List<TroopAmounts> AvailableTroops;
		public List<string> PillagedBuildingNames = new();
		/// <summary>
		/// Each entry pairs a building's localization key with an amount; the amount both picks the
		/// plural form and is inserted into the constructing text.
		/// </summary>
		public List<(string el, int amount)> BuildingsInConstruction = new();
		public DescriptionDetails Description;
		public IMapEntity Town;
		public ICommanderState StoredCommander;
		public string StoredCommanderName;
		public List<TroopDetails> Troops;
		public string TeamName;
		public Color TeamColor;
		public PlainTextDetails OccupyBonuses;
		/// <summary>
		/// Only read by DrawStatusInformation for the Raze and Convert states, where it fills the
		/// pluralized duration line.
		/// </summary>
		public int RoundsTillTakeover = -1;
		/// <summary>
		/// Level and MaxLevel default to -1, so the upgrade-level block stays hidden until MaxLevel
		/// is set above zero.
		/// </summary>
		public int Level = -1;
		public int MaxLevel = -1;
		public int Id;
		public List<string> UpgradableBuildings = new();
		public IList<BacteriaReference> Bacterias;
		public List<string> ModifierTraces;
		/// <summary>
		/// Maps each build site size to how many sites are free; listed only in the HUD view of a
		/// claimed town.
		/// </summary>
		public Dictionary<BuildSiteSize, int> BuildSites;
		public TownViewMode ViewMode;
		/// <summary>
		/// The three input types pair with InputKey, SecondaryInputKey and ThirdInputKey and are
		/// shown only in the world view.
		/// </summary>
		public InputType InputType = InputType.NoInput;
		public InputType SecondaryInputType = InputType.NoInput;
		public InputType ThirdInputType = InputType.NoInput;
		public string InputKey;
		public string SecondaryInputKey;
		public string ThirdInputKey;
		public DetailsFrame Frame => DetailsFrame.None;
		public bool IsSecondary { get; set; }
		public bool HasExpandedContent => true;

		/// <summary>
		/// HUD view shows most lists regardless of the details flag, world view shows several only
		/// with details, and the coop-partner view adds a coop header and hides the construction
		/// list.
		/// </summary>
		public enum TownViewMode
		{
			ViewFromHUD,
			ViewFromWorld,
			ViewFromWorldCoopPartner,
		}

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			// When the input manager is null, isMouseKeyboard is false, so details depend only on
			// the expanded-tooltip flag and the gamepad hint at the end is drawn.
			bool expandedTooltip = GamepadGlobalHotkeysStaticAccessUnsafe.Current.ExpandedTooltipsActive;
			IInputManager inputManager = InputManagerStaticAccessUnsafe.Current;
			bool isMouseKeyboard = inputManager != null && inputManager.CurrentInputMode == InputMode.MouseAndKeyboard;
			bool showDetails = isMouseKeyboard || expandedTooltip;

			drawer.AddHeaderDivider(loc.GetText(Description.NameKey), loc.GetText(Description.CustomNameKey), TeamColor);

			if (ViewMode == TownViewMode.ViewFromWorldCoopPartner)
			{
				drawer.AddText("<coop>" + loc.GetText("Adventure/CoopMenu/Header")); //TMP Sprites Require rich text to be on for the sprite, make sure to add rich text if you use a sprite!
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
			}

			if(MaxLevel > 0) //Must not be 0 to avoid a "0 tower"
			{
				if (showDetails || ViewMode == TownViewMode.ViewFromHUD)
				{
					drawer.AddImageDivider();
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
					drawer.AddUpgradeLevel(loc.GetText("Adventure/MapEntityHUD/Upgrades"), Level, MaxLevel);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
				}
			}

			DrawStoredCommanderInformation(drawer, loc, StoredCommander, StoredCommanderName);

			// Computed once and used to gate every building, build site, troop and pillage
			// section; a town without a claimable component counts as unclaimed.
			bool isClaimed = Town.TryGetComponent<IClaimableComponent>(out var claimableComponent) &&
			                 claimableComponent.Status == MapEntityClaimState.Claimed;

			DrawStatusInformation(drawer, loc, Town, TeamName, TeamColor, RoundsTillTakeover);

			// Occupy bonuses appear only while the town is being occupied, after the status text
			// that names the occupying team.
			if (Town.TryGetComponent<IClaimableComponent>(out var claimable) &&
			    claimable.Status == MapEntityClaimState.Occupy)
			{
				OccupyBonuses.Draw(drawer, loc);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
			}

			if (showDetails)
			{
				DrawDefendingTroops(drawer, loc, Troops);
			}

			// Upgradable buildings are listed only in the HUD view, one upgrade-icon row per name.
			if (UpgradableBuildings.Count > 0 & isClaimed)
			{
				if (ViewMode == TownViewMode.ViewFromHUD)
				{
					drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/UpgradableBuildingsHeader"), string.Empty);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
					foreach (string entry in UpgradableBuildings)
					{
						drawer.AddEntry(drawer.GetUpgradeIcon(), entry, string.Empty);
					}

					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
				}
			}

			// Example: an entry ("building key", 2) localizes the name, then selects the plural
			// form for 2 and formats it with the name and 2.
			if (BuildingsInConstruction.Count > 0 & isClaimed && ViewMode != TownViewMode.ViewFromWorldCoopPartner)
			{
				if (showDetails || ViewMode == TownViewMode.ViewFromHUD)
				{
					drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/ConstructingBuildingsHeader"), string.Empty);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
					foreach ((string building, int amount) in BuildingsInConstruction)
					{
						var locname = loc.GetText(building);
						var locGetPlural = loc.GetPluralText("Adventure/TownListHUD/Constructing", amount, locname, amount);
						drawer.AddEntry(drawer.GetBuildingInProgressIcon(), locGetPlural, string.Empty);
					}

					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
				}
			}

			if (BuildSites.Count > 0 & isClaimed)
			{
				if (ViewMode == TownViewMode.ViewFromHUD)
				{
					drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/AvailableBuildSites"), string.Empty);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
					foreach (KeyValuePair<BuildSiteSize, int> entry in BuildSites)
					{
						// Example: Small with value 3 gives "3" in white followed by the small
						// build site text in its plural form for 3.
						string customText = $"{entry.Value.ToString().White()} {loc.GetPluralText(GetBuildsiteLocKey(entry.Key), entry.Value)}";
						drawer.AddEntry(null, customText, string.Empty);
					}

					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
				}
			}

			if (AvailableTroops.Count > 0 & isClaimed)
			{
				// Troops always show in the HUD view, in the world view only with details, and
				// never in the coop-partner view.
				if ((ViewMode == TownViewMode.ViewFromWorld & showDetails) || ViewMode == TownViewMode.ViewFromHUD)
				{
					drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/AvailableTroopsHeader"), string.Empty);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
					for (int i = 0; i < AvailableTroops.Count; i++)
					{
						TroopAmounts entry = AvailableTroops[i];
						// Entries with zero amount and zero income are skipped, but the stripe
						// flag still follows the list index, so skipped rows can leave two
						// neighbours with the same shading.
						if (entry.Amount > 0 || entry.Income > 0)
						{
							// Example: Amount 5 and Income 2 give "5" in white followed by "(+2)"
							// in the warm stone colour.
							string customText = $"{entry.Amount.ToString().White()} {$"(+{entry.Income})".WarmStone()}";
							drawer.AddEntry(drawer.GetTroopIcon(), entry.LocalizedName, customText, i % 2 != 0);
						}
					}

					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
				}
			}

			if (PillagedBuildingNames.Count > 0 & isClaimed)
			{
				// Pillaged buildings show unless it is the world view without details; unlike
				// other lists, no spacing follows.
				if (showDetails || ViewMode != TownViewMode.ViewFromWorld)
				{
					drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/PillagedBuildingsHeader"), string.Empty);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
					for (int i = 0; i < PillagedBuildingNames.Count; i++)
					{
						var name = PillagedBuildingNames[i];
						drawer.AddEntry(drawer.GetPillageIcon(), name.SoftRed(), null, i % 2 != 0);
					}
				}
			}

			if (showDetails)
			{
				DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
				DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);
			}

			if (ViewMode == TownViewMode.ViewFromWorld)
			{
				drawer.AddLabelsWithInputTypes(loc.GetText(InputKey), InputType, loc.GetText(SecondaryInputKey), SecondaryInputType, loc.GetText(ThirdInputKey), ThirdInputType);
			}

			// Non-mouse input in the HUD view gets a confirm-button select hint, extended with the
			// extra-button build hint when the town is claimed.
			if (!isMouseKeyboard)
			{
				if (ViewMode == TownViewMode.ViewFromHUD)
				{
					string text = loc.GetText("Adventure/TooltipInstruction/Select");
					string instructionText = UIStringCache.GetInputActionTag(InputActions.UI.Confirm) + " " + text;
					if (isClaimed)
					{
						var buildActionText = loc.GetText("Adventure/TownListHUD/BuildAction.Gamepad");
						instructionText = instructionText + " " +
						                  UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton1) + " " + buildActionText;
					}

					drawer.AddLabelWithImage(instructionText);
				}
			}
		}

		/// <summary>
		/// A null or empty list draws nothing; each row's name is pluralized by the troop amount,
		/// which is also shown in white.
		/// </summary>
		public static void DrawDefendingTroops(IDetailsDrawer drawer, ILocalizationHandler loc, List<TroopDetails> troopsDetailsList)
		{
			if (troopsDetailsList != null && troopsDetailsList.Count > 0)
			{
				drawer.AddTextLeftRight(loc.GetText("Adventure/TroopManagementMenu/DefendingTroopsHeader"), string.Empty);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
				for (int i = 0; i < troopsDetailsList.Count; i++)
				{
					TroopDetails troopDetails = troopsDetailsList[i];
					drawer.AddEntry(drawer.GetDefenceIcon(),
									loc.GetPluralTextGeneric(troopDetails.Description.NameKey, troopDetails.Description.Amount),
									troopDetails.Description.Amount.ToString().White(), i % 2 != 0);
				}

				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
			}
		}

		/// <summary>
		/// Unknown sizes log a warning and return the initial value of locKey unchanged.
		/// </summary>
		private string GetBuildsiteLocKey(BuildSiteSize buildSiteKey)
		{
			string locKey = "";
			switch (buildSiteKey)
			{
				case BuildSiteSize.Small:
					locKey = "MapEntities/BuildSite/Small";
					break;
				case BuildSiteSize.Medium:
					locKey = "MapEntities/BuildSite/Medium";
					break;
				case BuildSiteSize.Large:
					locKey = "MapEntities/BuildSite/Large";
					break;
				default:
					Debug.LogWarning("Received incorrect build site size");
					break;
			}

			return locKey;
		}

		/// <summary>
		/// Draws the header and name only when a commander is stored; the name itself is not
		/// checked.
		/// </summary>
		public static void DrawStoredCommanderInformation(IDetailsDrawer drawer, ILocalizationHandler loc,
														  ICommanderState StoredCommander, string storedCommanderName)
		{
			if (StoredCommander != null)
			{
				drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/StoredWielderHeader"), string.Empty);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
				drawer.AddText(storedCommanderName);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
			}
		}

		/// <summary>
		/// Without a claimable component nothing is drawn; any state other than Claimed gets the
		/// siege title and trailing spacing, and Occupy, Raze and Convert add team-coloured text,
		/// the latter two also a duration pluralized by roundsTillTakeover.
		/// </summary>
		public static void DrawStatusInformation(IDetailsDrawer drawer, ILocalizationHandler loc, IMapEntity town,
												 string teamName, Color teamColor, int roundsTillTakeover)
		{
			if (town.TryGetComponent<IClaimableComponent>(out var claimableComponent))
			{
				if (claimableComponent.Status != MapEntityClaimState.Claimed)
				{
					drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/SiegeTitle"), string.Empty);
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
				}

				switch (claimableComponent.Status)
				{
					case MapEntityClaimState.Occupy:
						drawer.AddText("Adventure/TownListHUD/Occupied".Localize(loc, teamName.Color(teamColor)));
						break;
					case MapEntityClaimState.Raze:
						drawer.AddText("Adventure/TownListHUD/Raze".Localize(loc, teamName.Color(teamColor)));
						drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
						drawer.AddText(loc.GetPluralText("Adventure/TownListHUD/RazeDuration",
														 roundsTillTakeover, roundsTillTakeover));
						break;
					case MapEntityClaimState.Convert:
						drawer.AddText("Adventure/TownListHUD/Convert".Localize(loc, teamName.Color(teamColor)));
						drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.SmallSpace);
						drawer.AddText(loc.GetPluralText("Adventure/TownListHUD/ConvertDuration",
														 roundsTillTakeover, roundsTillTakeover));
						break;
				}

				if (claimableComponent.Status != MapEntityClaimState.Claimed)
				{
					drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MediumSpace);
				}
			}
		}
		/// <summary>
		/// LocalizedName is drawn as given; IncomeMultiplierNotConsidered is not read by this
		/// class.
		/// </summary>
		public struct TroopAmounts
		{
			public string LocalizedName;
			public int Amount;
			public int Income;
			public bool IncomeMultiplierNotConsidered;
		}
	}
}
