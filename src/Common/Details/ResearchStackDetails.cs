/*
 * Builds the tooltip for a stack of research tiers. It shows a header, the stack name and an
 * optional description, then one block per tier with its bacteria details. After that come the
 * cost of the next tier to buy and a status line about buying. The caller sets MissingBuilding,
 * MaxedOut, CanBuy, YourTurn and TierInfos beforehand, and Draw only reads them.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common.Details {
    public struct ResearchStackDetails : IDetails {
        public DetailsFrame Frame => DetailsFrame.FrameTopCircle;
        private bool _isSecondary;
        
        public bool IsSecondary { get => _isSecondary; set => _isSecondary = value; }
        
        /// <summary>
        /// One tier of the stack. Tier is zero-based and shown to players plus one. IsOwned drives
        /// both the tier's highlight color and whether its cost can be shown.
        /// </summary>
        public struct TierInfo {
            public int Tier;
            public List<IDetails> Bacterias;
            public bool IsOwned;
            public ResearchDefinition Definition;
        }

        public ResearchStack Stack;
        public int NumOwned;
        public Sprite TopIcon;
        public bool MissingBuilding;
        public bool MaxedOut;
        public bool CanBuy;
        public bool YourTurn;
        public ITeamResourcesState AvailableResources;
        public List<TierInfo> TierInfos;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            drawer.AddFrameTopCircle(TopIcon);

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
            
            drawer.AddText(loc.GetText("Adventure/KingdomResearchOverview/Header"), FontType.Paragraph, FontColor.Gold16);

            drawer.AddText(loc.GetText(Stack.NameKey), FontType.Header);
            
            // The description block and its divider are added only when the localized text is
            // non-empty.
            if (loc.GetText(Stack.DescriptionKey) != "") {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                drawer.AddImageDivider();
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                drawer.AddText(loc.GetText(Stack.DescriptionKey), FontType.ParagraphSmall, FontColor.Grey);
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
            drawer.AddImageDivider();
            
            bool addedCost = false;
            CostDetails cost = new CostDetails();
            // TierInfos must be non-null, and the tiers are drawn in list order.
            foreach (ResearchStackDetails.TierInfo tierInfo in TierInfos) {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                string tierTitle = loc.GetText("Adventure/KingdomInformationHUD/ResearchTierHeader").ToUpper();
                int tierLvl = tierInfo.Tier + 1;
                drawer.AddTextWithDivider(tierTitle, tierLvl.ToString());
                
                // Owned tiers fade in a gold color and the rest in grey.
                Color color = tierInfo.IsOwned ? new Color(1, 0.77f, 0.18f) : Color.grey;
                drawer.AddBottomFade(color);
                
                DetailUtilities.DrawBacteriaDetails(tierInfo.Bacterias, drawer, loc, true);
                
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Double);

                // Only the first unowned tier in list order supplies the cost. With tiers 0 and 1
                // owned and tier 2 not, the cost is tier 2's and the label uses level 3. If every
                // tier is owned, no cost is drawn.
                if (!tierInfo.IsOwned && addedCost == false) {
                    addedCost = true;
                    cost.Cost = tierInfo.Definition.Requirements.Cost;
                    cost.PurchaseDetail = $"{tierTitle} {tierLvl}";
                    cost.AvailableResources = AvailableResources;
                }
            }

            if (addedCost) {
                drawer.AddImageDivider();
                cost.Draw(drawer, loc);
            }

            if (MissingBuilding == true) {
                drawer.AddLabelWithImage(loc.GetText("Adventure/BuildMenu/Warnings/MissingBuildings"), InputType.NoInput);
                // A missing building ends the tooltip here, so no buy, affordability, turn or max
                // line is added.
                return;
            }
            
            // These checks are independent rather than else-if. When not maxed, with CanBuy true
            // and YourTurn false, both the buy label and the not-your-turn label appear. A
            // NumOwned above 0 picks the upgrade text, and 0 picks the buy text.
            if (MaxedOut == false && CanBuy == true) {
                string actionBuyText = loc.GetText(NumOwned > 0 ? "Adventure/KingdomResearchOverview/UpgradeResearch" : "Adventure/KingdomResearchOverview/BuyResearch");
                drawer.AddLabelWithImage(actionBuyText, InputType.LeftMouseClickOrConfirm);
            }

            if (MaxedOut == false && CanBuy == false && YourTurn) {
                drawer.AddLabelWithImage(loc.GetText("Common/Resource/CostCantAfford"), InputType.NoInput);
            }

            if (MaxedOut == false && YourTurn == false) {
                drawer.AddLabelWithImage(loc.GetText("Common/Resource/NotYourTurn"), InputType.NoInput);
            }

            if (MaxedOut) {
                drawer.AddText(loc.GetText("Adventure/KingdomResearchOverview/ResearchMax"), FontType.Paragraph, FontColor.BrightGreen);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
            }
        }
    }
}
