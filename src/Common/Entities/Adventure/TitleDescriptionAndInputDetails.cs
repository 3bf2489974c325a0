/*
 * Draws a general tooltip from localization keys: a title with an optional secondary-title prefix,
 * an optional description, and up to three input instructions. When the description and the first
 * two input keys are all null or empty, it uses the small title-only frame.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TitleDescriptionAndInputDetails : IDetails
    {
        public string TitleKey;
        public string DescriptionKey;
        public string InputKey;
        public string SecondaryInputKey;
        public string ThirdInputKey;
        public string SecondaryTitleKey = string.Empty;
        
        public InputType InputType = InputType.NoInput;
        public InputType SecondaryInputType = InputType.NoInput;
        public InputType ThirdInputType = InputType.NoInput;

        public DetailsFrame Frame => TitleOnly() ? DetailsFrame.Small : DetailsFrame.Large;
        public bool IsSecondary { get; set; }
        public bool ShowInputInstruction = true;
        
        private bool TitleOnly()
        {
            // Only the description and the first two input keys decide the frame size.
            return string.IsNullOrEmpty(DescriptionKey) && string.IsNullOrEmpty(InputKey) && string.IsNullOrEmpty(SecondaryInputKey);
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // A set secondary title is drawn before the title inside <low> tags and separated by a
            // dash, all on one Large line.
            if (SecondaryTitleKey != string.Empty)
            {
                drawer.AddText("<low>" + loc.GetText(SecondaryTitleKey) + " – </low>" + loc.GetText(TitleKey),
                    FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            }
            else
            {
                drawer.AddText(loc.GetText(TitleKey), FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            }
            
            if (!string.IsNullOrEmpty(DescriptionKey))
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
                drawer.AddText(loc.GetText(DescriptionKey), FontType.NormalItalic, HorizontalAlignment.Center, VerticalAlignment.Center,  FontColor.Positive);
            }
            
            // Clearing ShowInputInstruction ends drawing after the title and description.
            if (!ShowInputInstruction)
            {
                return;
            }
            
            // All three label and input pairs go to a single call. Each key is localized even when
            // unset, and each input type defaults to NoInput.
            drawer.AddLabelsWithInputTypes(loc.GetText(InputKey), InputType, loc.GetText(SecondaryInputKey), SecondaryInputType, 
                loc.GetText(ThirdInputKey), ThirdInputType);
        }
    }
}
