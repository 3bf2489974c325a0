/*
 * Draws a plain name and description block, placing the icon beside the name in a horizontal row
 * when an icon is set.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
	public struct DescriptionDetails : IDetails
	{
		public string NameKey;
		public string CustomNameKey;
		public string DescriptionKey;
		public int Amount;
		public Sprite Icon;

		public DetailsFrame Frame => DetailsFrame.DefaultFrame;
		public bool IsSecondary { get => IsSecondaryPart; set => IsSecondaryPart = value; }
		private bool IsSecondaryPart;

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
	        // BeginHorizontal and EndHorizontal are guarded by the same Icon check so they always
	        // pair up around the name.
	        if (Icon != null)
	        {
		        drawer.BeginHorizontal();
		        drawer.AddImage(Icon);
	        }

	        // The plural form of the name is chosen from Amount.
	        drawer.AddText(loc.GetPluralTextGeneric(NameKey, Amount), FontType.MediumSerif, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);

	        if (Icon != null)
	        {
		        drawer.EndHorizontal();
	        }

	        drawer.AddText(loc.GetText(DescriptionKey), FontType.MediumSerifItalic, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);
        }
    }
}
