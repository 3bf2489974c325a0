/*
 * Builds the tooltip for an adventure-map building: a title, an optional description, the local
 * player's troop stock with income, and up to three input hints. Draw runs top to bottom and stops
 * after the description when the viewer is not the current local player, so troops and input hints
 * show only for that player. The frame size depends only on whether any description or input text
 * is set.
 */
#nullable enable
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client;
using UnityEngine;
using SongsOfConquest.Client.UI;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AdventureBuildingDetails : IDetails
    {
        /// <summary>
        /// Localization key for the main title; it is always drawn, prefixed by SecondaryTitleKey
        /// when that is non-empty.
        /// </summary>
        public string TitleKey;
        public string DescriptionKey;
        public string InputKey;
        public string SecondaryInputKey;
        public string ThirdInputKey;
        /// <summary>
        /// Defaults to empty so that Draw takes the plain-title branch unless a secondary title is
        /// assigned.
        /// </summary>
        public string SecondaryTitleKey = string.Empty;
        public List<AdventureTownDetails.TroopAmounts> AvailableTroops = new List<AdventureTownDetails.TroopAmounts>();
        public InputType InputType = InputType.NoInput;
        public InputType SecondaryInputType = InputType.NoInput;
        public InputType ThirdInputType = InputType.NoInput;
        /// <summary>
        /// When false, Draw returns after the description, skipping the troop list and the input
        /// labels.
        /// </summary>
        public bool IsCurrentLocal = true;

        /// <summary>
        /// Small frame only for a title-only tooltip, as decided by TitleOnly.
        /// </summary>
        public DetailsFrame Frame
        {
            get
            {
                if (!TitleOnly())
                {
                    return DetailsFrame.Standard;
                }
                return DetailsFrame.Small;
            }
        }

        public bool IsSecondary
        {
            set; get;
        }

        /// <summary>
        /// True when the description and the first two input keys are all null or empty;
        /// ThirdInputKey is not checked.
        /// </summary>
        bool TitleOnly()
        {
            return string.IsNullOrEmpty(DescriptionKey) && string.IsNullOrEmpty(InputKey) && string.IsNullOrEmpty(SecondaryInputKey);
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (SecondaryTitleKey != string.Empty)
            {
                // The secondary title is wrapped in low-emphasis tags and joined to the main title
                // with a dash, for example "Secondary – Title".
                drawer.AddText("<low>" + loc.GetText(SecondaryTitleKey) + " – </low>" + loc.GetText(TitleKey), FontType.NotoSerifUi_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            }
            else
            {
                drawer.AddText(loc.GetText(TitleKey), FontType.NotoSerifUi_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            }

            if (!string.IsNullOrEmpty(DescriptionKey))
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                drawer.AddText(loc.GetText(DescriptionKey), FontType.PragmataPro_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.def);
            }

            if (!IsCurrentLocal)
            {
                return;
            }

            if (AvailableTroops != null && AvailableTroops.Count > 0)
            {
                // The troop block appears only if at least one troop has stock; a list where every
                // troop has only income shows nothing.
                if (AvailableTroops.Any(x => x.Amount > 0))
                {
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                    drawer.AddTextLeftRight(loc.GetText("Adventure/TownListHUD/AvailableTroopsHeader"), string.Empty);
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);

                    for (int i = 0; i < AvailableTroops.Count; i++)
                    {
                        AdventureTownDetails.TroopAmounts troop = AvailableTroops[i];
                        // Rows are kept for troops with stock or income, so one with amount 0 and
                        // income 3 still appears as "0 (+3)".
                        if (troop.Amount > 0 || troop.Income > 0)
                        {
                            string amountString = troop.Amount.ToString().White();
                            amountString += $" {string.Format("(+{0})", troop.Income).WarmStone()}";
                            // Shading alternates on the list index, not the drawn-row count, so a
                            // skipped troop can leave two neighbouring rows with the same shading.
                            drawer.AddEntry(drawer.GetTroopIcon(), troop.LocalizedName, amountString, i % 2 != 0);
                        }
                    }

                    // If any troop's income skips the player-settings multiplier, one shared
                    // notice is added under the list.
                    if (AvailableTroops.Any(x => x.IncomeMultiplierNotConsidered))
                    {
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);

                        drawer.AddText(
                            text: loc.GetText("Adventure/Tooltips/PlayerSettingsTroopIncomeNotApplied").Highlight(),
                            font: FontType.PragmataPro_small,
                            HorizontalAlignment.left,
                            VerticalAlignment.top,
                            color: FontColor.subHeader);
                    }

                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.GiantProfile);
                }
            }

            // Drawn even when the keys are empty; each label pairs with its matching input type.
            drawer.AddLabelsWithInputTypes(loc.GetText(InputKey), InputType, loc.GetText(SecondaryInputKey), SecondaryInputType, loc.GetText(ThirdInputKey), ThirdInputType);
        }
    }
}
