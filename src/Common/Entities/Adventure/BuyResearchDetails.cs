/*
 * Shows a research purchase: its name header and description, then the requirements, with the
 * research's bacteria details passed in as the extras callback.
 */
#nullable enable
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public struct BuyResearchDetails : IDetails
    {
        public ResearchDetails Research;
        public BuildingRequirementsDetails RequirementsDetails;
        public DetailsFrame Frame => DetailsFrame.Standard;
        public bool IsSecondary { readonly get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            Research.DrawNameHeaderWithDescription(drawer, loc);
            // The local copy lets the lambda reach the struct's fields, since struct lambdas
            // cannot capture this.
            var self = this;
            self.RequirementsDetails.Draw(drawer, loc, () => self.Research.DrawBacteriaDetails(drawer, loc));
        }
    }
}
