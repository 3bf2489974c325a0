/*
 * Pairs a troop's details with the research it requires. Drawing is delegated entirely to the
 * wrapped TroopDetails, so RequiredResearch is not shown here.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Details {
    public class TroopIncomeDetails : IDetails {
        public List<ResearchTypes> RequiredResearch = new List<ResearchTypes>();
        public TroopDetails Details;
        
        public DetailsFrame Frame => DetailsFrame.FrameTopHex;
        public bool IsSecondary { get; set; }
        
        public void Draw(IDetailsDrawer drawer, Localization.ILocalizationHandler loc) => Details.Draw(drawer, loc);
    }
}
