/*
 * Builds the tooltip body for a map entity. The description comes first, then the building
 * requirements. Inside the requirements' callback, the current level, current walls, sell value,
 * modifier traces and bacterias are drawn in that order. As a struct, it is a value snapshot that
 * its creator fills in before Draw is called.
 */
using System.Collections.Generic;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details {
    public struct AdventureMapEntityDetails : IDetails {
        public DetailsFrame Frame => DetailsFrame.FrameTopHex;
        private bool _isSecondary;
        public bool IsSecondary { get => _isSecondary; set => _isSecondary = value; }
        
        public DescriptionDetails Description;
        public bool HasLevels;
        public int CurrentLevel;
        public bool HasWalls;
        public int CurrentWalls;
        public BuildingRequirementsDetails RequirementDetails;
        public List<AdventureMapEntityLevelDetails> LevelDetails;
        public List<AdventureMapEntityLevelDetails> WallsDetails;
        
        public bool HasSellValue;
        public CostDetails SellValue;

        public int Id;
        public IList<BacteriaReference> Bacterias;
        public List<string> ModifierTraces;
        
        public int BuildTime;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            Description.Draw(drawer, loc);
            // A lambda in a struct cannot capture this, so a copy is captured instead. The
            // callback sees the field values as they were when Draw started.
            AdventureMapEntityDetails details = this;
            RequirementDetails.Draw(drawer, loc, () => {
                details.DrawExtras(drawer, loc);
            });

        }

        private void DrawExtras(IDetailsDrawer drawer, ILocalizationHandler loc) {
            if (HasLevels) {
                // CurrentLevel counts from 1, so level 1 reads LevelDetails[0]. A level of 0 with
                // HasLevels set would index -1 and throw. The same holds for CurrentWalls below.
                LevelDetails[CurrentLevel - 1].Draw(drawer, loc);
            }

            if (HasWalls) {
                WallsDetails[CurrentWalls - 1].Draw(drawer, loc);
            }
            
            if (HasSellValue) {
                drawer.AddText(loc.GetText("Common/Details/MapEntitySellValue"), FontType.Paragraph);
                // Each sell-value resource gets its own paragraph line, in the order that
                // SortedCostEntries gives.
                foreach (Cost.CostEntry cost in SellValue.Cost.SortedCostEntries) {
                    Resource resource = new Resource(cost.Type, cost.Amount);
                    drawer.AddText(resource.ToLocalizedString(loc, true), FontType.Paragraph);
                }
            }
            
            DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
            DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);
        }
    }
}
