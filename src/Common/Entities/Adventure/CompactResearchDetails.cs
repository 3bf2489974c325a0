/*
 * Draws a research entry in short form: its name header and description, then its bacteria
 * details, with no requirements section.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class CompactResearchDetails : IDetails
    {
        public ResearchDetails ResearchDetails;

        public DetailsFrame Frame => DetailsFrame.Standard;

        public bool IsSecondary
        {
            set; get;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            ResearchDetails.DrawNameHeaderWithDescription(drawer, loc);
            ResearchDetails.DrawBacteriaDetails(drawer, loc);
        }
    }
}
