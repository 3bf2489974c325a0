/*
 * Holds the serialized requirements for a build (cost, research, buildings, level) and draws them
 * into a details panel with a footer warning. BuildingRequirements is the Unity-serialized data.
 * BuildingRequirementsDetails takes the team's resources, research and buildings at construction.
 * Its Draw renders the cost, research and building sections in that order, and each section
 * reports whether it is met. The checks reuse BuildingRequirementValidator's static helpers, so
 * the panel agrees with the validator. After the sections, one footer line shows the first unmet
 * item among research, buildings and a full queue, and otherwise shows a cost error or a click
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    // wrapper for entities
    [Serializable]
    public class BuildingRequirements : IBuildingRequirements
    {
        /// <summary>
        /// The getters return these same arrays, not copies, so changing an element through them
        /// changes this object.
        /// </summary>
        [SerializeField] private Cost _cost;
        [SerializeField] private ResearchTypes[] _requiredResearch;
        [SerializeField] private RequiredBuilding[] _requiredBuildings;
        [SerializeField] private int _requiredLevel;

        public Cost Cost => _cost;
        public ResearchTypes[] RequiredResearch => _requiredResearch;
        public RequiredBuilding[] RequiredBuildings => _requiredBuildings;
        public int RequiredLevel => _requiredLevel;

        /// <summary>
        /// Replaces only the required-buildings array and keeps the given array itself; cost,
        /// research and level stay as serialized.
        /// </summary>
        public void ReplaceBuildingRequirementsInternally(RequiredBuilding[] newRequiredBuildings)
        {
            _requiredBuildings = newRequiredBuildings;
        }
    }

    /// <summary>
    /// All availability data is fixed at construction, so an instance shows state as it was then;
    /// build a new one to refresh it.
    /// </summary>
    public class BuildingRequirementsDetails
    {
        public readonly IBuildingRequirements Requirements;

        private readonly ITeamResourcesState _availableResources;
        private readonly IEnumerable<ResearchTypes> _availableResearch;
        private readonly IResearchLookup _researchLookup;
        private readonly IEnumerable<BuildingRequirementBuilding> _availableBuildings;
        private readonly IMapEntityManifest _entityManifest;
        /// <summary>
        /// Affects only the footer warning; it never changes whether a section counts as met.
        /// </summary>
        private readonly bool _buildQueueFull;

        /// <summary>
        /// Set to false to draw only the requirement sections, with no footer label.
        /// </summary>
        public bool DrawRequirementWarnings = true;

        public BuildingRequirementsDetails(IBuildingRequirements requirements, ITeamResourcesState availableResources,
            IEnumerable<ResearchTypes> availableResearch, IResearchLookup researchLookup,
            IEnumerable<BuildingRequirementBuilding> availableBuildings, IMapEntityManifest entityManifest, bool buildQueueFull)
        {
            Requirements = requirements;
            _availableResources = availableResources;
            _availableResearch = availableResearch;
            _researchLookup = researchLookup;
            _availableBuildings = availableBuildings;
            _entityManifest = entityManifest;
            _buildQueueFull = buildQueueFull;
        }

        /// <summary>
        /// extras runs after the three sections and before the footer, so callers can add content
        /// between them.
        /// </summary>
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc, Action extras = null)
        {
            if (Requirements == null)
                return; // should always have basic requirements, even if they are free
            
            var resourcesMet = DrawCost(drawer, loc, Requirements, _availableResources);
            var researchMet = DrawResearch(drawer, loc, Requirements, _availableResearch, _researchLookup);
            var buildingsMet = DrawBuildings(drawer, loc, Requirements, _availableBuildings, _entityManifest);
            // Affordability only chooses between the click prompt and the cost error in the last
            // branch; research and buildings are handled by earlier branches.
            var showClick = resourcesMet;

            extras?.Invoke();

            if (DrawRequirementWarnings)
            {
                InputType noInput = InputType.NoInput;
                // The branches are in priority order and only one warning is added. For example,
                // with research met, a building missing and the queue full, only MissingBuilding
                // is shown.
                if (!researchMet)
                {    // always show warning for research
                    drawer.AddLabelWithImage(
                        loc.GetText("Common/Resource/InsufficientResearch").Color(FontManifest.Load().GetColor(FontColor.AA_Red)),
                        noInput);
                }
                else if (!buildingsMet)
                {    // always show warning for buildings
                    drawer.AddLabelWithImage(
                        loc.GetText("Common/Resource/MissingBuilding").Color(FontManifest.Load().GetColor(FontColor.AA_Red)),
                        noInput);
                }
                else if (_buildQueueFull)
                {   // build queue is full
                    drawer.AddLabelWithImage(
                        loc.GetText("Adventure/Tooltips/Build/BuildQueueFull").Color( FontManifest.Load().GetColor(FontColor.AA_Red) ), 
                        noInput );
                }
                else
                {   // only warn for resources if others requirements are met
                    // Reached only when research and buildings are met and the queue is not full.
                    // If the team can afford the cost it shows the plain click prompt with confirm
                    // input; otherwise it shows the red cost text with no input.
                    var errorText = loc.GetText("Common/Resource/CostCantAfford").Color(FontManifest.Load().GetColor(FontColor.AA_Red));
                    var clickText = loc.GetText("Common/Resource/CostClick");

                    drawer.AddLabelWithImage(
                        showClick ? clickText : errorText,
                        showClick ? InputType.LeftMouseClickOrConfirm : noInput);
                }
            }
        }

        #region statics

        private static void DrawLargeSpace(IDetailsDrawer drawer)
        {
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
        }

        private static void DrawMediumSpace(IDetailsDrawer drawer)
        {
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
        }

        private static void DrawHeader(IDetailsDrawer drawer, string text)
        {
            drawer.AddTextLeftRight(text.ToUpper(), string.Empty);
        }
        
        private static bool DrawCost(IDetailsDrawer drawer, ILocalizationHandler loc, IBuildingRequirements requirements,
            ITeamResourcesState resourcesState)
        {
            // A null cost or one with no entries draws nothing and counts as met.
            if (requirements.Cost?.CostEntries == null || requirements.Cost.CostEntries.Count <= 0)
                return true;

            // The cost breakdown is drawn before the affordability check, so it appears whether or
            // not the team can pay.
            new CostDetails {Cost = requirements.Cost, AvailableResources = resourcesState}.Draw(drawer, loc);
            return BuildingRequirementValidator.ValidateCost(requirements.Cost, resourcesState);
        }

        private static bool DrawResearch(IDetailsDrawer drawer, ILocalizationHandler loc,
            IBuildingRequirements requirements, IEnumerable<ResearchTypes> availableResearch, IResearchLookup researchLookup)
        {
            // With no required research the section, including its header, is skipped and counts
            // as met.
            if (requirements.RequiredResearch == null || requirements.RequiredResearch.Length == 0)
                return true;

            DrawHeader(drawer, loc.GetText("Common/Details/RequiredResearch"));
            DrawMediumSpace(drawer);
            
            // Set true when any entry is unmet. Every entry is still drawn, and the method returns
            // the negation.
            var hasRequiredResearch = false;
            foreach (var research in requirements.RequiredResearch)
            {
                var researchMet = BuildingRequirementValidator.ValidateResearch(research, availableResearch);
                if (!researchMet)
                    hasRequiredResearch = true;

                var researchDescription = researchLookup.GetDetails(research);
                var nameText = loc.GetText(researchDescription.Description.NameKey);
                var researchMapEntityText = loc.GetText(researchDescription.ResearchMapEntityNameKey);
                // Met entries are aquamarine and unmet ones red. The name of the entity that
                // provides the research follows in parentheses, uncoloured.
                var color = FontManifest.Load().GetColor(researchMet ? FontColor.Aquamarine : FontColor.AA_Red);
                var labelText = $"{nameText.Color(color)} ({researchMapEntityText})";
                drawer.AddEntry(researchDescription.Description.Icon, labelText, string.Empty);
            }
            
            DrawLargeSpace(drawer);
            return !hasRequiredResearch;
        }

        private static bool DrawBuildings(IDetailsDrawer drawer, ILocalizationHandler loc,
            IBuildingRequirements requirements, IEnumerable<BuildingRequirementBuilding> availableBuildings, IMapEntityManifest entityManifest)
        {
            // With no required buildings the section is skipped and counts as met.
            if (requirements.RequiredBuildings == null || requirements.RequiredBuildings.Length == 0)
                return true;
            
            DrawHeader(drawer, loc.GetText("Common/Details/RequiredBuildings"));
            DrawMediumSpace(drawer);
            
            // Set true when any requirement is unmet. All entries are still listed, and the method
            // returns the negation.
            var hasRequiredBuilding = false;
            foreach (var buildingRequirement in requirements.RequiredBuildings)
            {
                var buildingRequirementMet = 
                    BuildingRequirementValidator.ValidateBuilding(buildingRequirement, availableBuildings);
                if (!buildingRequirementMet)
                    hasRequiredBuilding = true;

                // Uses the same UInt16 cast of entity that ValidateBuilding uses for matching, so
                // the drawn portrait and name belong to the blueprint being counted.
                var unitEntity = entityManifest.GetBlueprint((UInt16)buildingRequirement.entity);
                var nameTetx = loc.GetText(unitEntity.NameKey);
                var color = FontManifest.Load().GetColor(buildingRequirementMet
                    ? FontColor.Aquamarine
                    : FontColor.AA_Red);

                string labelText;
                // A minLevel of 1 or less uses the plain entry text; above 1, the level-specific
                // text also takes the level. Both choose their plural form from count.
                if (buildingRequirement.minLevel > 1)
                {
                    labelText = loc.GetPluralText(
                        "Common/Details/RequiredBuildings/EntryLevel",
                        buildingRequirement.count,
                        new
                        {
                            nameTetx = nameTetx,
                            count = buildingRequirement.count.ToString(),
                            level = buildingRequirement.minLevel.ToString()
                        });
                }
                else
                {
                    labelText = loc.GetPluralText(
                        "Common/Details/RequiredBuildings/Entry",
                        buildingRequirement.count,
                        new
                        {
                            nameTetx = nameTetx,
                            count = buildingRequirement.count.ToString()
                        });
                }
                
                // The colour is applied to the whole formatted label, so count and level take the
                // met or unmet colour too.
                drawer.AddEntry(unitEntity.Portrait, labelText.Color(color), string.Empty);
            }
            DrawLargeSpace(drawer);
            return !hasRequiredBuilding;
        }
        
        #endregion
    }
}
