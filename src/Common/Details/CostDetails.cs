/*
 * Lists a cost's resources, each colored by whether the team can afford it, and adds the matching
 * click or can't-afford input hint. Draw, DrawInputLabel and CanAffordCost all treat a missing
 * AvailableResources as affordable, because comparing the null-propagated result with false turns
 * null into true.
 */
using SongsOfConquest.Client.UI;

using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;



namespace SongsOfConquest.Common.Details
{
	public struct CostDetails : IDetails
    {
        public Cost Cost;
        public string PurchaseDetail;
        public ITeamResourcesState AvailableResources;
        public bool HideZeroCosts;

        public DetailsFrame Frame => DetailsFrame.DefaultFrame;
        public bool IsSecondary { get => IsSecondaryPart; set => IsSecondaryPart = value; }
        private bool IsSecondaryPart;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // A null cost, a null entry list or an empty list draws nothing at all, not even the
            // header.
            if (Cost?.CostEntries == null || Cost.CostEntries.Count == 0) return;

            string detailPostfix = string.Empty;
            // A non-null detail is appended to the header after " - "; null leaves the bare cost
            // text.
            if (PurchaseDetail != null) detailPostfix = " - " + PurchaseDetail;

            drawer.AddTextLeftRight(loc.GetText("Common/Resource/Cost") + detailPostfix, string.Empty);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            
            var entries = Cost.SortedCostEntries;
            for (var i = 0; i < entries.Count; i++)
            {
	            var resourceCost = entries[i];
	            // Zero amounts are skipped only when HideZeroCosts is set; otherwise they are
	            // listed like any other entry.
	            if (resourceCost.Amount == 0 && HideZeroCosts == true)
	            {
		            continue;
	            }
	            
	            var resource = new Resource(resourceCost.Type, resourceCost.Amount);
	            // True when resources are unknown or sufficient, giving the default color; only a
	            // definite shortfall gives magenta.
	            bool hasEnough = AvailableResources?.CanAffordResource(resourceCost.Type, resourceCost.Amount) != false;
	            var color = hasEnough ? FontManifest.Load().GetColor(FontColor.TextDefault)
		            : FontManifest.Load().GetColor(FontColor.TextMagenta);
	            string name = resource.ToLocalizedString(loc, false, true).Color(color);
	            drawer.AddEntry(drawer.GetResourceIcon((int)resource.Type, false), name, string.Empty, false);
            }

			drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.ExtraLarge);
	    }
        
        public void DrawInputLabel(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (Cost.CostEntries == null) return;

            bool canAffordCost = CanAffordCost();
            string localizationKey = canAffordCost ? "Common/Resource/CostClick" : "Common/Resource/CostCantAfford";
            
            // Affordable costs show the click-or-confirm input image; otherwise the can't-afford
            // label has no input attached.
            if (canAffordCost == true)
            {
                drawer.AddLabelWithImage(loc.GetText(localizationKey) , InputType.LeftMouseClickOrConfirm);
            }
            else
            {
                drawer.AddLabelWithImage(loc.GetText(localizationKey), InputType.NoInput);
            }
        }
        
        public bool CanAffordCost()
        {
	        var teamResourcesState = AvailableResources;
	        return teamResourcesState?.CanAffordCost(Cost) != false;
        }
    }
}
