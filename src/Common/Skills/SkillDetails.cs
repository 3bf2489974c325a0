/*
 * Holds the data for a skill's tooltip and draws it in the secondary details frame. The order is a
 * header with the skill's name and lore, an image divider, the description only when its key
 * exists, then the skill's bacteria details.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common.Skills
{
    public class SkillDetails : IDetails
    {
        public SkillReference SkillReference;
        public string NameKey;
        public string DescriptionKey;
        public DetailsFrame Frame => DetailsFrame.Secondary;

        public bool IsSecondary { get; set; }

        public List<IDetails> BacteriaDetails = new List<IDetails>();

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // The lore key is derived from SkillReference, while the name key comes from a stored
            // field.
            drawer.AddHeaderDivider(
                loc.GetText(NameKey),
                loc.GetText(SkillReference.GetLocalizationLoreKey()),
                new Color(0.2196078f, 0.05490196f, 0.1137255f),
                FontType.BodyFlavor,
                FontType.UnitDescriptionFlavor,
                HorizontalAlignment.Left,
                VerticalAlignment.Middle);
            drawer.AddImageDivider();
            // Without a description, the description and the spacing around it are left out.
            if (loc.HasKey(DescriptionKey))
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Divider);
                drawer.AddText(loc.GetText(DescriptionKey), FontType.UnitDescriptionFlavor, HorizontalAlignment.Center,
                    VerticalAlignment.Middle, FontColor.MenuLightYellow);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Tiny);
            }
            DetailUtilities.DrawBacteriaDetails(BacteriaDetails, drawer, loc);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Divider);
        }
    }
}
