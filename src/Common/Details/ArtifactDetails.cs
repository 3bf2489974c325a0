/*
 * Builds an artifact's tooltip or details panel by making a fixed sequence of calls on an
 * IDetailsDrawer, with every key localized through the supplied ILocalizationHandler. Draw reads
 * the struct's fields, the current input mode from InputManagerStaticAccessUnsafe and a debug
 * player preference, and from these chooses which blocks to emit: equipped banner, name,
 * description, slot, previous owner, effect list, cost, bottom fade and input hints. DrawNameEntry
 * is a separate compact one-row form with icon and name. The struct keeps no state between calls,
 * so callers fill its fields before drawing.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
	public struct ArtifactDetails : IDetails
    {
	    public string NameKey;
	    public string DescriptionKey;
	    public ArtifactSlot Slot;
	    public bool Equipped;
	    public Sprite Icon;
	    public List<IDetails> Bacterias;
	    public Color PowerLevelColor;
	    public string ActionTooltip;
	    
	    public EquipInstruction EquipInteraction;
	    public bool IsEquipped;
	    public bool HasMultipleEquipped;
	    public bool CanSell;

	    //True if details panel should be displayed in smaller format suited for placing it in an enlarged counterpart
	    private bool IsSecondaryPart;

	    /// <summary>
	    /// Purchase cost or sell value of this artifact
	    /// </summary>
	    public Common.Economy.Cost Cost;
	    
	    /// <summary>
	    /// Whether or not currently showing purchase cost vs. sell profit
	    /// </summary>
	    public bool IsPurchase;
	    
	    /// <summary>
	    /// The name of the team who owned this Artifact while it was visible in the market. Empty if Artifact wasn't sold.
	    /// </summary>
	    public string TeamName { get; set; }

	    //If showing in small tooltip when present on team member panel
	    public bool ShownInGamepadAdventureTooltip;
	    
	    //True if previous owner is present on details panel
	    public bool ShownInArtifactMarket;
	    
	    public DetailsFrame Frame => DetailsFrame.DefaultFrame;
	    /// <summary>
	    /// Exposes the private IsSecondaryPart flag required by IDetails; when it is true, Draw
	    /// leaves out the description block.
	    /// </summary>
	    public bool IsSecondary { 
		    get => IsSecondaryPart;
		    set => IsSecondaryPart = value; 
	    }
	    

	    /// <summary>
	    /// Blocks are emitted strictly top to bottom, so moving a call moves that block in the
	    /// panel, and spaces and dividers belong to the block that follows them.
	    /// </summary>
	    public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			if (IsEquipped)
			{
				string equippedText = "Common/CommanderInventory/CurrentlyEquipped".Localize(loc);
				drawer.AddText( equippedText.WarmStone(), FontType.MediumBold, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);
			}

			// Gamepad layout applies only when the artifact is shown in the market and an input
			// manager exists and reports Gamepad; in that layout the name, cost block and bottom
			// fade are skipped.
			var isGamepadMode = ShownInArtifactMarket
			                    && InputManagerStaticAccessUnsafe.Current != null
			                    && InputManagerStaticAccessUnsafe.Current.CurrentInputMode == Client.InputManagement.InputMode.Gamepad;

			string nameValue = loc.GetText(NameKey);
			// The slot key is built from the enum member name, so a slot member X looks up
			// InventorySlots/X.
			string slotName = loc.GetText("InventorySlots/"+ Slot.ToString());
			
			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

			if (!isGamepadMode)
			{
				drawer.AddSingleTextWithBackground(nameValue.Color(PowerLevelColor));
			}

			// The description is dropped both for the compact secondary panel and for the small
			// gamepad adventure tooltip.
			if (!IsSecondaryPart && !ShownInGamepadAdventureTooltip)
			{
				string description = loc.GetText(DescriptionKey);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
				drawer.AddText(description.Color("C1AC82"), FontType.NormalItalic, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);
			}
			
			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
			// An Undefined slot produces neither the slot line nor the space after it.
			if (Slot != ArtifactSlot.Undefined)
			{
				drawer.AddText(slotName.Grey(), FontType.MediumBold, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
			}
			
			// Null and empty TeamName both skip the previous-owner block and its divider.
			if (!string.IsNullOrEmpty(TeamName))
			{
				drawer.AddImageDivider();
				drawer.AddTextWithHeader("Adventure/ArtifactMarket/PreviousOwnerHeader".Localize(loc), TeamName);
			}
			
			drawer.AddImageDivider();
			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

			// The extended effect listing is used only when the preference is exactly 1; a missing
			// key reads as 0 and gives the normal listing.
			bool showExtensiveBacteriaDetails = PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1;
			if (showExtensiveBacteriaDetails)
			{
				DetailUtilities.DrawBacteriaDetailsDebug(this.Bacterias, drawer, loc);
			}
			else
			{
				DetailUtilities.DrawBacteriaDetails(this.Bacterias, drawer, loc);
			}

			if (Cost != null && !isGamepadMode)
			{
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
				drawer.AddImageDivider();
				string costLocKey = IsPurchase ? "Adventure/ArtifactTooltip/PurchaseValueHeader" : "Adventure/ArtifactTooltip/SellValueHeader";

				string costHeader = loc.GetText(costLocKey);
				drawer.AddTextWithHeader(costHeader, TeamName);
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
				// Entries are copied into a list so they can be indexed; the last AddEntry
				// argument is true for odd indices (1, 3, ...), so rows alternate.
				var orderedEntries = Cost.SortedCostEntries.ToList();
				for (int i = 0; i < orderedEntries.Count; i ++)
				{
					var costEntry = orderedEntries[i];
					drawer.AddEntry(
						drawer.GetResourceIcon((int)costEntry.Type, true),
						costEntry.Amount.ToString(),
						string.Empty,
						i % 2 != 0);
				}
			}
			
			if (!isGamepadMode)
			{
				drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
				drawer.AddBottomFade(PowerLevelColor);
			}

			if (!string.IsNullOrEmpty(ActionTooltip))
			{
				drawer.AddText(ActionTooltip, FontType.SmallItalic, HorizontalAlignment.AlignRight, VerticalAlignment.AlignCenter);
			}
			// None suppresses every hint. Use adds no click label but still reaches the sell, drop
			// and destroy hints; any other value looks up Adventure/TooltipInstruction/<member
			// name>, e.g. Trade gives Adventure/TooltipInstruction/Trade.
			if (EquipInteraction != EquipInstruction.None)
			{
				if (EquipInteraction != EquipInstruction.Use)
				{
					string instructionKey = $"Adventure/TooltipInstruction/{EquipInteraction.ToString()}";
					drawer.AddLabelWithImage(loc.GetText(instructionKey), new InputType(Client.InputManagement.MouseButton.Left, InputActions.Gamepad.UIExtraButton1));
				}

				IInputManager inputManager = InputManagerStaticAccessUnsafe.Current;
				// With CanSell, sell and drop hints appear only in keyboard-and-mouse mode, and
				// nothing appears for gamepad or without a manager; without CanSell, gamepad gets
				// button-bound drop and destroy hints, while any other mode, including no manager,
				// gets unbound destroy and drop hints.
				if (CanSell)
				{
					if (inputManager != null && inputManager.CurrentInputMode == Client.InputManagement.InputMode.KeyboardAndMouse)
					{
						drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Sell"), InputType.NoInput);
						drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Drop"), InputType.NoInput);
					}
				}
				else
				{ 
					if (inputManager != null && inputManager.CurrentInputMode == Client.InputManagement.InputMode.Gamepad)
					{
						drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Drop.Gamepad"), new InputType(InputActions.Gamepad.UIExtraButton2));
						drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Destroy.Gamepad"), new InputType(InputActions.Gamepad.DestroyArtifact));
					}
					else
					{
						drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Destroy"), InputType.NoInput);
						drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Drop"), InputType.NoInput);
					}
				
				}
				
			}
		}

	    /// <summary>
	    /// Single row with icon and localized name; the name is colored green when Equipped is set.
	    /// </summary>
	    public void DrawNameEntry(IDetailsDrawer drawer, ILocalizationHandler loc)
	    {
		    string fullName = loc.GetText(NameKey);
		    fullName = Equipped ? fullName.Green() : fullName;
	        drawer.AddEntry(Icon, fullName, string.Empty, false);
	    }

        /// <summary>
        /// Member names double as localization key suffixes in Draw, so renaming a member changes
        /// the key that is looked up.
        /// </summary>
        public enum EquipInstruction
        {
	        None,
            Equip,
            Unequip,
            Trade,
            Use,
        }
    }
}
