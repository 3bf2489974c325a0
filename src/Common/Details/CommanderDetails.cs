/*
 * Draws a commander panel with name and description, then offense and defense when requested, then
 * all specialisation effects joined under one header.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Localization;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Details
{
	public struct CommanderDetails : IDetails
    {
		public DescriptionDetails Description;
		public List<IDetails> Specialisations;
		public bool ShowStats;
		public ICommanderStats CurrentStats;
		
		public DetailsFrame Frame => DetailsFrame.DefaultFrame;
		public bool IsSecondary { get => IsSecondaryPart; set => IsSecondaryPart = value; }
		private bool IsSecondaryPart;

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
	        drawer.AddText(loc.GetPluralTextGeneric(Description.NameKey, Description.Amount), FontType.MediumBold, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);
	        drawer.AddText(loc.GetText(Description.DescriptionKey), FontType.SuperSmall, HorizontalAlignment.AlignCenter, VerticalAlignment.AlignCenter, FontColor.TextWhite);
	        // CurrentStats is read only when ShowStats is true, so it may stay unset otherwise;
	        // only current values are shown, with no original-value comparison.
	        if (ShowStats == true)
	        {
		        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
		        drawer.AddImageDivider();
		        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.ExtraLarge);
		        drawer.AddTextWithBackground("Commanders/Tooltip/Offense".Localize(loc), CurrentStats.Offense.GetValue().ToString());
		        drawer.AddTextWithBackground("Commanders/Tooltip/Defense".Localize(loc), CurrentStats.Defense.GetValue().ToString());
		        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
	        }

	        // Specialisations must not be null; each entry becomes text through
	        // DetailUtilities.GetBacteriaDescription with the third argument true, and
	        // FormatArrayValues joins the results.
	        if (Specialisations.Count > 0)
	        {
		        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
		        drawer.AddImageDivider();
		        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
		        drawer.AddTextWithHeader("Commanders/Tooltip/Specializations".Localize(loc),
			        TooltipDescription.FormatArrayValues(Specialisations.Select(x =>
				        DetailUtilities.GetBacteriaDescription(x, loc, true)).ToArray()));
		        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
	        }

        }
    }
}
